/*
 * Base for plugin descriptors identified by a MAXScript class name, with alternate names for
 * matching. IsCreatable and LocalizedName run MAXScript queries on demand and cache the answers in
 * protected fields, so each query normally runs once per object. Equals compares a given name
 * against the class name, its MAXScript string form, the localized name and the synonym.
 */
using System.Xml.Serialization;
using Prinotix.Classes.Extensions;
using Prinotix.MaxLayers;

namespace Prinotix.MaxBindings.Plugin
{
    public abstract class PluginBase
    {
        #region Members

        protected string _className;
        protected string _synonym;
        protected string _asString;
        protected string _localizedName;
        /// <summary>
        /// Null until the first IsValidClass query; once set, later checks reuse it even if
        /// ClassName changes.
        /// </summary>
        protected bool? _isValidClass;

        #endregion

        #region Properties

        public abstract string DisplayName { get; set; }

        public virtual string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }

        public virtual string Synonym
        {
            get { return _synonym; }
            set { _synonym = value; }
        }

        [XmlIgnore]
        public virtual bool IsCreatable
        {
            get { return IsValidClass(ClassName); }
            // The setter ignores its value; the getter always goes through IsValidClass.
            internal set { }
        }

        [XmlIgnore]
        public virtual string LocalizedName
        {
            get
            {
                // A non-creatable class falls back to DisplayName without a MAXScript query, and
                // nothing is cached on this path.
                if (IsCreatable == false)
                    return DisplayName;

                if (_localizedName == null)
                {
                    // Renderer instances return ClassName directly and leave _localizedName null.
                    if (this is Renderer)
                        return ClassName;

                    // The script reads the class's LocalizedName property if it exists and
                    // otherwise yields the class itself.
                    var checkPropertyString = $"if (isProperty {ClassName} #LocalizedName) then {ClassName}.LocalizedName else {ClassName}";
                    _localizedName = Maxscript.ExecuteStringMaxscriptQuery(checkPropertyString);
                }

                return _localizedName;
            }

            protected set { _localizedName = value; }
        }

        #endregion

        #region MethodsPrivate

        private string AsString()
        {
            if (_asString == null)
            {
                var stringQuery = ClassName + " as string";
                _asString = Maxscript.ExecuteStringMaxscriptQuery(stringQuery);
            }

            return _asString;
        }

        #endregion

        public override string ToString()
        {
            return ClassName;
        }

        public bool Equals(string className)
        {
            if (string.IsNullOrWhiteSpace(className))
                return false;

            // A match on any of the four names counts as equal; AsString and LocalizedName may
            // each run a MAXScript query on their first use.
            return className.EqualsIgnoreCase(AsString()) ||
                   className.EqualsIgnoreCase(ClassName) ||
                   className.EqualsIgnoreCase(LocalizedName) ||
                   className.EqualsIgnoreCase(Synonym);
        }

        protected virtual bool IsValidClass(string className)
        {
            if (_isValidClass == null)
            {
                var compareScript = $"classOf {className} != UndefinedClass";
                _isValidClass = Maxscript.ExecuteBooleanMaxscriptQuery(compareScript);
            }

            return _isValidClass.Value;
        }
    }
}
