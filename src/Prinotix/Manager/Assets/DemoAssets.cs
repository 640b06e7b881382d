namespace Prinotix.Manager.Assets {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>   A demo assets. </summary>
    [Serializable]
    public class DemoAssets {

        /// <summary> Initializes a new instance of the <see cref="DemoAssets" /> class. </summary>
        public DemoAssets () { }

        /// <summary> Gets the filename of the file. </summary>
        /// <value> The filename of the file. </value>
        [XmlIgnore]
        public string FileName {
            // XmlIgnore keeps FileName out of the XML, so it must be set again after loading.
            get;
            set;
        }

        /// <summary> Gets or sets the version. </summary>
        /// <value> The version. </value>
        public int Version {
            get;
            set;
        }

        /// <summary> Gets or sets the name. </summary>
        /// <value> The name. </value>
        public string Name {
            get;
            set;
        }

        /// <summary> Gets or sets the identifier of the brand. </summary>
        /// <value> The identifier of the brand. </value>
        public int BrandID {
            get;
            set;
        }

        /// <summary> Gets or sets a value indicating whether this object is active. </summary>
        /// <value> True if this object is active, false if not. </value>
        public DateTime Active {
            // Despite its summary, Active holds a date; MinValue is the default when the XML omits
            // it.
            get;
            set;
        } = DateTime.MinValue;

        /// <summary> Gets or sets a value indicating whether this object is active. </summary>
        /// <value> True if this object is active, false if not. </value>
        public bool IsActive {
            // IsActive defaults to true, so a catalogue missing this element loads as active.
            get;
            set;
        } = true;

        /// <summary> Gets or sets the Date/Time of the last check. </summary>
        /// <value> The last check. </value>
        public DateTime LastCheck {
            // MinValue marks a catalogue that has never been checked.
            get;
            set;
        } = DateTime.MinValue;

        /// <summary> Gets or sets the message. </summary>
        /// <value> The message. </value>
        public string Message {
            get;
            set;
        }

        /// <summary> Gets or sets the SVG icon. </summary>
        /// <value> The SVG icon. </value>
        public string SvgIcon {
            get;
            set;
        }
        
        /// <summary> Gets or sets the color. </summary>
        /// <value> The color. </value>
        public string Color {
            get;
            set;
        }
        /// <summary> Gets or sets the width of the message. </summary>
        /// <value> The width of the message. </value>
        public int MessageWidth {
            get;
            set;
        }

        /// <summary> Gets or sets the height of the message. </summary>
        /// <value> The height of the message. </value>
        public int MessageHeight {
            get;
            set;
        }

        /// <summary> Gets or sets the directories. </summary>
        /// <value> The directories. </value>
        public List<Directory> Directories {
            // Initialised so a document with no directories gives an empty list rather than null.
            get;
            set;
        } = new List<Directory>();

        /// <summary>   A directory. </summary>
        [Serializable]
        public class Directory {
            /// <summary>   Gets or sets the parent. </summary>
            /// <value>   The parent. </value>
            public Directory Parent {
                // Parent is serialised as a nested element with no XmlIgnore, so setting it
                // creates a cycle the XmlSerializer cannot write.
                get;
                set;
            }

            /// <summary> Gets or sets the name. </summary>
            /// <value> The name. </value>
            public string Name {
                get;
                set;
            }

            /// <summary>   Gets or sets a message describing the message. </summary>
            /// <value>   A message describing the message. </value>
            public string Message {
                get;
                set;
            }

            /// <summary> Gets or sets the description. </summary>
            /// <value> The description. </value>
            public string Description {
                get;
                // Defaults to empty so a missing element reads as empty text, not null.
                set;
            } = string.Empty;

            /// <summary>   Gets or sets the cover. </summary>
            /// <value>   The cover. </value>
            public string Cover {
                get;
                set;
            }

            /// <summary> Gets or sets the SVG icon. </summary>
            /// <value> The SVG icon. </value>
            public string SvgIcon {
                get;
                set;
            }

            /// <summary> Gets or sets the color. </summary>
            /// <value> The color. </value>
            public string Color {
                get;
                set;
            }

            /// <summary> Gets or sets the assets. </summary>
            /// <value> The assets. </value>
            public List<Asset> Assets {
                get;
                set;
            } = new List<Asset>();

            /// <summary>   Gets or sets the directories. </summary>
            /// <value>   The directories. </value>
            [XmlElement( "Directory" )]
            public List<Directory> Directories {
                // XmlElement writes child directories as repeated Directory elements directly
                // under this one, without a wrapping list element.
                get;
                set;
            } = new List<Directory>();

            /// <inheritdoc />
            public override string ToString () {
                // The name is appended only when present, to tell nodes apart when debugging or
                // listed.
                if (!string.IsNullOrWhiteSpace( this.Name ))
                    return base.ToString() + ": " + this.Name;

                return base.ToString();
            }
        }

        /// <summary>   An asset. </summary>
        [Serializable]
        public class Asset {
            /// <summary> Gets or sets the message. </summary>
            /// <value> The message. </value>
            public string Message {
                get;
                set;
            }
            /// <summary> Gets or sets the full pathname of the file. </summary>
            /// <value> The full pathname of the file. </value>
            public string Path {
                get;
                set;
            }

            /// <summary> Gets or sets the thumbnail. </summary>
            /// <value> The thumbnail. </value>
            public string Thumbnail {
                get;
                set;
            }

            /// <summary>   Gets or sets the maximum version. </summary>
            /// <value>   The maximum version. </value>
            public int MaxVersion {
                get;
                set;
            }

            /// <summary> Gets or sets the renderer. </summary>
            /// <value> The renderer. </value>
            public string Renderer {
                get;
                set;
            }
            
            /// <summary> Gets or sets the modified. </summary>
            /// <value> The modified. </value>
            [XmlIgnore]
            public DateTime Modified {
                // Modified is stored in XML only through ModifiedString, which keeps the date
                // only.
                get;
                set;
            }

            /// <summary> Gets the modified. </summary>
            /// <value> The modified. </value>
            [XmlElement( "Modified" )]
            public string ModifiedString {
                // Round-trips only the date part; e.g. 14:30 on a given day is read back as
                // midnight of that day.
                get => this.Modified.ToString( "yyyy-MM-dd", CultureInfo.InvariantCulture );
                // ParseExact throws on any other format or an empty element, failing the whole
                // deserialisation.
                set => this.Modified = DateTime.ParseExact( value, "yyyy-MM-dd", CultureInfo.InvariantCulture );
            }

            /// <summary> Gets or sets the description. </summary> 
            /// <value> The description. </value>
            public string Description {
                get;
                set;
            } = string.Empty;

            /// <summary> Gets or sets the faces. </summary>
            /// <value> The faces. </value>
            public long Faces {
                get;
                set;
            }

            /// <summary> Gets or sets the vertices. </summary>
            /// <value> The vertices. </value>
            public long Vertices {
                get;
                set;
            }

            /// <summary> Gets or sets the bitmaps. </summary>
            /// <value> The bitmaps. </value>
            public int Bitmaps {
                get;
                set;
            }

            /// <summary> Gets or sets the objects. </summary>
            /// <value> The objects. </value>
            public int Objects {
                get;
                set;
            }

            /// <summary> Gets or sets the lights. </summary>
            /// <value> The lights. </value>
            public int Lights {
                get;
                set;
            }

            /// <summary> Gets or sets the size of the file. </summary>
            /// <value> The size of the file. </value>
            public long FileSize {
                get;
                set;
            }

            /// <summary> Gets or sets the download. </summary>
            /// <value> The download. </value>
            public string Download {
                get;
                // Defaults to empty so a missing element is not null.
                set;
            } = string.Empty;

            /// <summary>   Gets or sets the cover. </summary>
            /// <value>   The cover. </value>
            public string Cover {
                get;
                set;
            }

            /// <inheritdoc />
            public override string ToString () {
                if (!string.IsNullOrWhiteSpace( this.Path ))
                    return base.ToString() + ": " + this.Path;

                return base.ToString();
            }
        }
    }
}
