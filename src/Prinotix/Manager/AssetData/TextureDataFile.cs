/*
 * Lazily reads a texture item's width, height, bit description and alpha flag through the
 * Properties helpers, and caches them so later reads skip the lookup. Width and Height share one
 * cached dimension tuple, which is filled by whichever of them runs first. Bits and ColorMode
 * share one cached description string, which both split on ';'.
 */
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using System.ComponentModel;
using System.Linq;

namespace Prinotix.Manager.AssetData
{
    public class TextureDataFile : AssetDataFile
    {
        private (int? width, int? height) _dimension;
        private bool? _alfa;
        private string _bitmapType;
        public TextureDataFile(ListItemBase item) : base(item) { }

        [Description("Width: ")]
        public string Width
        {
            get
            {
                // The tuple counts as loaded only once its width has a value, so a lookup that
                // returns no width is repeated on every read.
                if (!_dimension.width.HasValue)
                {
                    _dimension = Prinotix.Manager.Assets.Properties.GetDimension(item);
                }
                // A zero width is shown as an empty string rather than "0"; Height applies the
                // same width test.
                if (_dimension.width == 0)
                {
                    return string.Empty;
                }
                return _dimension.width.ToString();
            }
        }

        [Description("Height: ")]
        public string Height
        {
            get
            {
                if (!_dimension.width.HasValue)
                {
                    _dimension = Prinotix.Manager.Assets.Properties.GetDimension(item);
                }
                if (_dimension.width == 0)
                {
                    return string.Empty;
                }
                return _dimension.height.ToString();
            }
        }

        [Description("Bits: ")]
        public string Bits
        {
            get
            {
                if (_bitmapType == null)
                {
                    _bitmapType = Prinotix.Manager.Assets.Properties.GetDescription(item);
                }
                // Storing an empty string keeps Split from failing on null and stops a further
                // lookup on later reads.
                if (_bitmapType == null)
                {
                    _bitmapType = string.Empty;
                }
                // For a description "a;b" Bits gives "a" and ColorMode gives "b"; with no ';' both
                // return the whole string.
                return _bitmapType.Split(';').FirstOrDefault();
            }
        }

        [Description("Color Mode: ")]
        public string ColorMode
        {
            get
            {
                if (_bitmapType == null)
                {
                    _bitmapType = Prinotix.Manager.Assets.Properties.GetDescription(item);
                }
                if (_bitmapType == null)
                {
                    _bitmapType = string.Empty;
                }
                return _bitmapType.Split(';').LastOrDefault();
            }
        }

        [Description("Has Alfa: ")]
        public bool? HasAlfa
        {
            get
            {
                if (_alfa.HasValue)
                {
                    return _alfa.Value;
                }
                // No lookup is made for a null or missing item, and null is returned without
                // caching, so a later read tries again.
                if (item == null || item.ItemStatus == Prinotix.Manager.Assets.Status.Missing)
                {
                    return null;
                }
                _alfa = Prinotix.Manager.Assets.Properties.GeHasAlfa(item);
                return _alfa.Value;
            }
        }
    }
}
