/*
 * Stores a file's tags and comment in a hidden XML file whose root holds Tags and Comment
 * elements. ReadMeta loads the file into _xmlDoc and copies both values into the base fields; when
 * the file is not valid XML, it is first rebuilt from plain text through UpdateDescription.
 * UpdateMeta makes sure that read has happened and that a document exists before changing values.
 * Save writes the current values into _xmlDoc and rewrites the file, or deletes the file when both
 * values are blank.
 */
namespace Prinotix.Update.IO
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using MetaData;

    public class ModelMeta : FileMetaBase
    {
        /// <summary>
        /// Document kept between ReadMeta and Save, so Save rewrites the loaded structure.
        /// </summary>
        private XmlDocument _xmlDoc;
        public ModelMeta(string file)
            : base(file)
        { }

        public override void UpdateMeta(Meta meta, string newValue)
        {
            // Loads the current file values first, so changing one kind keeps the other kind's
            // value from disk. Without this, the base would fill the other kind with an empty
            // string.
            if (_tags == null || _comment == null)
            {
                ReadMeta();
                if (_xmlDoc == null)
                {
                    _xmlDoc = new XmlDocument();
                    FillXmlDoc(_xmlDoc, string.Empty, string.Empty);
                }
            }

            base.UpdateMeta(meta, newValue);
        }

        public override bool Save()
        {
            // Both values blank means there is nothing to store, so the file is removed and false
            // is returned.
            if (string.IsNullOrWhiteSpace(Tags) && string.IsNullOrWhiteSpace(Comment))
            {
                if (Prinotix.IO.AssetFile.Exists(FileName))
                    Prinotix.IO.AssetFile.Delete(FileName);
                return false;
            }

            UpdateValue(Meta.Tags, Tags);
            UpdateValue(Meta.Comment, Comment);

            // Overwriting a hidden file fails on Windows, so the file is made Normal before saving
            // and hidden again afterwards.
            if (File.Exists(FileName))
                File.SetAttributes(FileName, FileAttributes.Normal);
            _xmlDoc.Save(FileName);
            File.SetAttributes(FileName, FileAttributes.Hidden);
            return true;
        }

        public override FileMetaBase Clone()
        {
            // The copy first reads the same file through its own UpdateMeta, then has both values
            // overwritten with this object's current ones.
            var model = new ModelMeta(FileName);
            model.UpdateMeta(Meta.Tags, Tags);
            model.UpdateMeta(Meta.Comment, Comment);
            return model;
        }

        /// <summary>
        /// Used when the file is not well-formed XML. Every line after the first becomes the
        /// comment, tags are emptied, and the file is rewritten as XML. Returns null if writing
        /// fails.
        /// </summary>
        private XmlDocument UpdateDescription()
        {
            var xmlDocument = new XmlDocument();
            var lines = File.ReadAllLines(FileName, Encoding.Default);

            var comment = string.Empty;

            // Starts at 1 to skip the first line. Each kept line is followed by
            // Environment.NewLine, so lines x, a, b give a comment of a and b, each ending in a
            // newline.
            for (int i = 1; i < lines.Length; i++)
            {
                comment += lines[i];
                if (i < lines.Length) comment += Environment.NewLine;
            }

            FillXmlDoc(xmlDocument, string.Empty, comment);
            try
            {
                if (File.Exists(FileName))
                    File.SetAttributes(FileName, FileAttributes.Normal);
                xmlDocument.Save(FileName);
                File.SetAttributes(FileName, FileAttributes.Hidden);
                return xmlDocument;
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Builds a root element with Tags and Comment children holding CDATA. The element names
        /// come from the Meta enum names, so renaming those members changes the file format.
        /// </summary>
        private static void FillXmlDoc(XmlDocument xmlDoc, string tags, string comment)
        {
            var root = xmlDoc.CreateElement("root");

            var tagsElement = xmlDoc.CreateElement(Meta.Tags.ToString());
            var tagsCData = xmlDoc.CreateCDataSection(tags);
            tagsElement.AppendChild(tagsCData);

            var commentElement = xmlDoc.CreateElement(Meta.Comment.ToString());
            var commentCData = xmlDoc.CreateCDataSection(comment);
            commentElement.AppendChild(commentCData);

            root.AppendChild(tagsElement);
            root.AppendChild(commentElement);

            xmlDoc.AppendChild(root);
        }

        private void UpdateValue(Meta xPath, string newValue)
        {
            // Builds an empty document when none was loaded, so the select below has a root.
            if (_xmlDoc == null || _xmlDoc.FirstChild == null)
            {
                _xmlDoc = new XmlDocument();
                FillXmlDoc(_xmlDoc, string.Empty, string.Empty);
            }

            // FirstChild must be the root element; documents built by FillXmlDoc have nothing
            // before it.
            var xmlNode = _xmlDoc.FirstChild.SelectSingleNode(xPath.ToString());

            if (xmlNode != null)
                xmlNode.InnerText = newValue;
        }

        private string GetValue(Meta xPath)
        {
            var xmlNode = _xmlDoc.FirstChild.SelectSingleNode(xPath.ToString());

            return xmlNode == null ? string.Empty : xmlNode.InnerText;
        }

        protected override void ReadMeta()
        {
            // A missing file leaves _xmlDoc as it was.
            if (File.Exists(FileName))
            {
                _xmlDoc = new XmlDocument();
                try
                {
                    _xmlDoc.Load(FileName);
                }
                // Try to make correct the description file if the ini contains a mistake
                catch (XmlException)
                {
                    _xmlDoc = UpdateDescription();
                }
                catch
                {
                    _xmlDoc = null;
                }
            }

            // Set to empty before the reads, so the base getters see non-null fields even when no
            // document loads.
            Tags = string.Empty;
            Comment = string.Empty;

            if (_xmlDoc == null)
            {
                return;
            }

            Tags = GetValue(Meta.Tags);
            Comment = GetValue(Meta.Comment);
        }
    }
}
