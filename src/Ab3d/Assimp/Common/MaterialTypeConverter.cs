using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Resources;

namespace Ab3d.Assimp.Common
{
    /// <summary>
    /// TypeConverter that converts string to Material object. <br/>
    /// This TypeConverter accepts the following text formats:
    /// <list type="bullet">
    /// <item>
    /// <description>Brush text: this text is converted with BrushConverter and then wrapped in DiffuseMaterial</description>
    /// </item>
    /// <item>
    /// <description><b>E:{brush text}</b> or <b>Emissive:{brush text}</b>: this text is converted with BrushConverter and then wrapped in EmissiveMaterial</description>
    /// </item>
    /// <item>
    /// <description><b>S:specular power;{brush text}</b> or <b>Specular:specular power;{brush text}</b>: this text is converted with BrushConverter and then wrapped in DiffuseMaterial and SpecularMaterial</description>
    /// </item>
    /// <item>
    /// <description>file or web image path: an ImageBrush is created from the given image path.</description>
    /// </item>
    /// </list>
    /// </summary>
    internal class MaterialTypeConverter : System.ComponentModel.TypeConverter
    {
        /// <summary>
        /// One BrushConverter is shared by all instances of this converter.
        /// EnsureBrushTypeConverter creates it on first use.
        /// </summary>
        private static TypeConverter _brushTypeConverter;

        /// <summary>
        /// Each instance fills its own array on the first call to ContainsSupportedImageExtention.
        /// </summary>
        string[] _supportedImageExtentions;


        // Another include function that can be used: AssemblyName.GetAssemblyName(file)
        // https://docs.microsoft.com/en-us/dotnet/api/system.reflection.assemblyname.getassemblyname?view=netcore-3.1
        static List<string> _allAssemblyNamesThatUsePowerToys;

        void EnsureBrushTypeConverter()
        {
            if (_brushTypeConverter == null)
                _brushTypeConverter = new System.Windows.Media.BrushConverter();
        }


        /// <summary>
        /// Determines whether this type converter can convert an object of the given type
        /// to the type of this converter, using the specified context.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;


            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Determines if conversion from this Material to a specified type is possible in the specified context. 
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // With no context, or no instance to inspect, every destination type is reported as
            // convertible.
            if ((context == null) || (context.Instance == null))
                return true;

            // Only a DiffuseMaterial with a SolidColorBrush is passed to BrushConverter. The
            // material groups built for emissive or specular text go to the base converter.
            if (context.Instance is DiffuseMaterial)
            {
                var diffuseMaterial = context.Instance as DiffuseMaterial;
                if (diffuseMaterial.Brush is SolidColorBrush)
                {
                    // For SolidColorBrush we convert it with brush converter
                    EnsureBrushTypeConverter();
                    return _brushTypeConverter.CanConvertTo(context, destinationType);
                }
            }


            return base.CanConvertTo(context, destinationType);
        }


        /// <summary>
        /// Converts a specified text string to a Material object.
        /// 
        /// The text can start with "E:" or "Emissive:" (EmissiveMaterial) or with "S:power;" or "Specular:power;" (DiffuseMaterial with SpecularMaterial).
        /// 
        /// When the text contains a supported image extension, an ImageBrush is created:
        ///       "sourceFilePath (full or relative)" - the image is read from a file or from the application resources
        ///       "http(s)://" - the image is read from the web response stream
        /// Otherwise the text is converted with BrushConverter.
        ///           
        /// If no brush is created, then we just return the result of a call to the base converter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A non-string value gives null here and goes straight to the base converter at the
            // end.
            var text = value as string;

            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    // first check if text contains "E:color_text" for emissive material type
                    // if yes the value represents brush and return EmissiveMaterial
                    // if there is no E: or Emissive: check if text contains "S:specular_power;{brush text}" for SpecularMaterial
                    // if yes the value represents brush and return DiffuseMaterial with SpecularMaterial  
                    // in all other cases convert text to brush and use DiffuseMaterial


                    Brush convertedBrush;
                    Material resultMaterial;

                    bool isEmissive = false;
                    double specularPower = -1; // In XAML Specular material has no brush - we use white brush

                    // textLower is taken once from the full text and is not refreshed after the
                    // emissive prefix is cut off. So the specular check below only matches a
                    // prefix at the very start, and emissive and specular never combine.
                    string textLower = text.ToLower();
                    if (textLower.StartsWith("e:"))
                    {
                        text = text.Substring(2);
                        isEmissive = true;
                    }
                    else if (textLower.StartsWith("emissive:"))
                    {
                        text = text.Substring("emissive:".Length);
                        isEmissive = true;
                    }

                    // Example: in "S:20;Red", ':' is at 1 and ';' is at 4, so the power text is
                    // "20" and the brush text becomes "Red". Indices found in textLower are
                    // applied to text, which relies on both strings having the same length.
                    if (textLower.StartsWith("s:") || textLower.StartsWith("specular:"))
                    {
                        int strSpecularPowerIndex = textLower.IndexOf(':');
                        int endOfSpecularPowerIndex = textLower.IndexOf(';', strSpecularPowerIndex + 1);

                        // Without a ';', the prefix stays in text and the whole string goes on to
                        // the image or brush step below.
                        if (endOfSpecularPowerIndex > 0)
                        {
                            // A failed parse sets specularPower to 0, which is not > 0, so such
                            // text yields a plain DiffuseMaterial. The power is always read with
                            // '.' as the decimal separator.
                            double.TryParse(textLower.Substring(strSpecularPowerIndex + 1, endOfSpecularPowerIndex - strSpecularPowerIndex - 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out specularPower);

                            text = text.Substring(endOfSpecularPowerIndex + 1);
                        }
                    }


                    // The extension is matched anywhere in the text, without regard to case, so
                    // any text containing one is treated as an image path.
                    if (ContainsSupportedImageExtention(text))
                    {
                        // we want to create an image brush with the given image path

                        Uri imageUri;


                        BitmapImage imageSource = null;
                        Stream imageStream = null;

                        // This constructor is outside the inner try. Text that is not a valid URI
                        // is rethrown by the outer handler instead of falling back to the base
                        // converter.
                        imageUri = new Uri(text, UriKind.RelativeOrAbsolute);

                        try
                        {
                            if (imageUri.IsAbsoluteUri)
                            {
                                // this is absolute path (can still be web or local file)

                                if (imageUri.IsFile || imageUri.IsUnc)
                                {
                                    // if local file then get a stream from it
                                    imageStream = new FileStream(imageUri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                                }
                                else if (imageUri.Scheme == Uri.UriSchemeHttp || imageUri.Scheme == Uri.UriSchemeHttps)
                                {
                                    // if http request - get the stream from the web response
                                    WebRequest imageRequest = null;

                                    imageRequest = WebRequest.Create(imageUri);

                                    if (imageRequest != null)
                                    {
                                        // The response stream is not disposed here, because it
                                        // becomes the BitmapImage StreamSource below.
                                        imageStream = imageRequest.GetResponse().GetResponseStream();
                                    }
                                }
                            }
                            else if (Application.Current != null)
                            {
                                // relative path - PACK URI will be resolved According to the Application.ResourceAssembly
                                StreamResourceInfo imageStreamResondeInfo = null;

                                if (text.Contains("siteOfOrigin:,,,")) // otherwise call to Application.GetContentStream fails with takes more more then 30 seconds to throw an exception ...
                                    imageStreamResondeInfo = Application.GetRemoteStream(imageUri);
                                else
                                {
                                    imageStreamResondeInfo = Application.GetContentStream(imageUri);

                                    if (imageStreamResondeInfo == null)
                                    {
                                        // Not a content file => try the resource assembly
                                        try
                                        {
                                            // A failure here is swallowed so that the search
                                            // through assemblies referencing Ab3d.PowerToys
                                            // still runs.
                                            imageStreamResondeInfo = Application.GetResourceStream(imageUri);
                                        }
                                        catch { }


                                        // when texture is located in a PowerToys dll, this is because calling External project so Application.ResourceAssembly = External assembly
                                        // To load the mesh from our assembly, prepend "/PowerToysAssemblyName;Component"
                                        if ((imageStreamResondeInfo == null) && !text.Contains(";component/"))
                                        {
                                            // Try PowerToys as the owner assembly (that will cover also Ab3d.DXEngine and Ab3d.DXEngine.Wpf - they reference Ab3d.PowerToys )
                                            try
                                            {
                                                // The list is built once per AppDomain, on first
                                                // need, and then reused. Assemblies loaded
                                                // afterwards are never added.
                                                if (_allAssemblyNamesThatUsePowerToys == null)
                                                {
                                                    IEnumerable<Assembly> loadedPT = AppDomain.CurrentDomain.GetAssemblies().Where((Assembly a) => a.GetReferencedAssemblies().Any((AssemblyName r) => r.Name == "Ab3d.PowerToys"));

                                                    _allAssemblyNamesThatUsePowerToys = new List<string>();

                                                    foreach(var assembly in loadedPT)
                                                    {
                                                        var assemblyName = GetSafeAssemblyName(assembly.FullName);
                                                        _allAssemblyNamesThatUsePowerToys.Add(assemblyName);
                                                    }
                                                }

                                                // The format below places text right after
                                                // "component", so text must start with a slash.
                                                if (!text.StartsWith("/"))
                                                    text = "/" + text;


                                                foreach(var assemblyName in _allAssemblyNamesThatUsePowerToys)
                                                {
                                                    // Example: "Textures/wood.png" with assembly "MyApp"
                                                    // gives "/MyApp;component/Textures/wood.png".
                                                    string fullPath = string.Format("/{0};component{1}", assemblyName, text);

                                                    try
                                                    {
                                                        imageStreamResondeInfo = Application.GetResourceStream(new Uri(fullPath, UriKind.RelativeOrAbsolute));

                                                        // The first assembly whose resource exists wins, in
                                                        // the order GetAssemblies returned them.
                                                        if (imageStreamResondeInfo != null)
                                                            break; // OK we found the info
                                                    }
                                                    catch { }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }

                                if (imageStreamResondeInfo != null)
                                    imageStream = imageStreamResondeInfo.Stream;
                            }

                            // Reached for absolute URIs with other schemes, for relative paths not
                            // found above, and when no Application is running. Any failure in this
                            // block leaves imageStream null.
                            if (imageStream == null)
                            {
                                // error may have occurred in GetContentStream
                                // In such case we can try to use WebRequest directly to get the stream

                                // NOTE:
                                // This returns the stream for the given URI. For PACK URIs, this method will only return streams for content parts. 
                                // For more information, see https://msdn.microsoft.com/en-us/library/system.windows.application.getcontentstream(v=vs.110).aspx
                                try
                                {
                                    var request = WebRequest.Create(imageUri);
                                    if (request != null)
                                    {
                                        using (WebResponse response = request.GetResponse())
                                        {
                                            // A response that reports no positive length is not
                                            // read, and the text then falls through to the base
                                            // converter.
                                            if (response.ContentLength > 0)
                                            {
                                                var fileContent = new byte[response.ContentLength];

                                                using (Stream webStream = response.GetResponseStream())
                                                {
                                                    // ReadByte returns -1 at the end of the stream and
                                                    // Convert.ToByte(-1) throws. A body shorter than
                                                    // ContentLength therefore ends in the catch below
                                                    // with no image.
                                                    for (int i = 0; i < Convert.ToInt32(response.ContentLength); i++)
                                                    {
                                                        fileContent[i] = Convert.ToByte(webStream.ReadByte());
                                                    }
                                                }


                                                // The body is copied into memory, so the bitmap does
                                                // not depend on the response, which is disposed when
                                                // the using block ends.
                                                imageStream = new MemoryStream(fileContent);
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }

                            if (imageStream != null)
                            {
                                imageSource = new BitmapImage();

                                imageSource.BeginInit();
                                imageSource.StreamSource = imageStream;
                                // We will not initialize the Uri (just by setting StreamSource), this prevents creating temporary files
                                imageSource.EndInit();
                            }
                        }
                        catch
                        {
                            // Any I/O or decoding error here is swallowed. The null image then
                            // leads to the base converter, not to an exception.
                            imageSource = null;
                        }



                        if (imageSource != null)
                        {
                            convertedBrush = new ImageBrush(imageSource);
                        }
                        else
                        {
                            // error reading the file - we set convertedBrush to null so that the base converter is used
                            convertedBrush = null;
                        }
                    }
                    else
                    {
                        EnsureBrushTypeConverter();
                        // Text that BrushConverter cannot parse throws here and is rewrapped by
                        // the outer handler.
                        convertedBrush = _brushTypeConverter.ConvertFromString(context, culture, text) as Brush;
                    }

                    if (convertedBrush != null)
                    {
                        if (isEmissive)
                        {
                            // The black diffuse layer reflects no light, so the surface shows only
                            // the emitted brush.
                            resultMaterial = new MaterialGroup()
                            {
                                Children =
                                {
                                    new DiffuseMaterial(Brushes.Black),
                                    new EmissiveMaterial(convertedBrush)
                                }
                            };
                        }
                        else if (specularPower > 0)
                        {
                            // Reached only when a specular prefix gave a positive power. A zero or
                            // negative power yields a plain DiffuseMaterial.
                            resultMaterial = new MaterialGroup()
                            {
                                Children =
                                {
                                    new DiffuseMaterial(convertedBrush),
                                    new SpecularMaterial(Brushes.White, specularPower)
                                }
                            };
                        }
                        else
                        {
                            resultMaterial = new DiffuseMaterial(convertedBrush);
                        }

                        return resultMaterial;
                    }
                }
                catch (Exception e)
                {
                    // value cannot be null here, because text was non-empty. The original
                    // exception is kept as InnerException.
                    throw new Exception(string.Format("Cannot convert '{0}' ({1}) because {2}", value, value.GetType(), e.Message), e);
                }
            }

            // Reached for non-string values, for empty text, and when no brush was produced, such
            // as an image that could not be loaded.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a solid-color diffuse material is written back as brush text. Groups and image
            // brushes go to the base converter.
            if (value is DiffuseMaterial)
            {
                var diffuseMaterial = value as DiffuseMaterial;
                if (diffuseMaterial.Brush is SolidColorBrush)
                {
                    // For SolidColorBrush we convert it with brush converter
                    EnsureBrushTypeConverter();
                    return _brushTypeConverter.ConvertTo(context, culture, diffuseMaterial.Brush, destinationType);
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Returns true when any listed extension occurs anywhere in the text, so a path with
        /// ".png" in a folder name also counts.
        /// </summary>
        bool ContainsSupportedImageExtention(string text)
        {
            if (_supportedImageExtentions == null)
                _supportedImageExtentions = new string[] { ".png", ".jpg", ".gif", ".bmp", ".tif", ".tiff" };

            bool hasSupportedImageExtensions = false;

            text = text.ToLower();
            foreach (string extension in _supportedImageExtentions)
            {
                if (text.Contains(extension))
                {
                    hasSupportedImageExtensions = true;
                    break;
                }
            }

            return hasSupportedImageExtensions;
        }

        private static string GetSafeAssemblyName(string assemblyFullName)
        {
            // System.Reflection.Assembly.FullName could be:
            // AssemblyName, Version = 1.0.0.0, Culture = neutral, PublicKeyToken = ...

            if (!assemblyFullName.Contains(","))
                return assemblyFullName;


            // The Contains check above keeps IndexOf from returning -1 here, which Substring would
            // reject.
            int commaIndex = assemblyFullName.IndexOf(",");
            return assemblyFullName.Substring(0, commaIndex);
        }
    }
}
