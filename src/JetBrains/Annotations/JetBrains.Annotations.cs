/*
 * Declares marker attributes, each sealed and internal to this assembly, whose only state is the
 * strings or types given to their constructors or named properties. Every one carries
 * Conditional("JETBRAINS_ANNOTATIONS"), so any use of them is dropped from the compiled metadata
 * unless that symbol is defined where the annotated code is compiled. The classes themselves still
 * compile either way. None of them has behaviour, so anything that reads them must go through
 * reflection or source analysis. AttributeUsage limits where each may be placed and whether it may
 * repeat.
 */
using System;
using System.Diagnostics;

namespace JetBrains.Annotations {
    #pragma warning disable 1591, 242

    /// <summary>
    /// Parameter-only marker with no data; the next two follow the same empty pattern, the second
    /// and third widening to properties.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspDefaultRouteValuesAttribute : Attribute {
        public AspDefaultRouteValuesAttribute() { }
    }

    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspRouteValuesConstraintsAttribute : Attribute {
        public AspRouteValuesConstraintsAttribute() { }
    }

    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspRouteOrderAttribute : Attribute {
        public AspRouteOrderAttribute() { }
    }

    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspRouteVerbsAttribute : Attribute {
        public AspRouteVerbsAttribute() { }
    }

    /// <summary>
    /// Applies to classes only and cannot repeat on one class.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspAttributeRoutingAttribute : Attribute {
        /// <summary>
        /// No constructor takes this value, so it can only be given as a named argument, as in
        /// HttpVerb = "GET", and it stays null otherwise.
        /// </summary>
        public string HttpVerb { get; set; }
        public AspAttributeRoutingAttribute() { }
    }

    /// <summary>
    /// Method-only and single-use; HttpVerb works as in AspAttributeRoutingAttribute, set only
    /// through a named argument.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspMinimalApiDeclarationAttribute : Attribute {
        public string HttpVerb { get; set; }
        public AspMinimalApiDeclarationAttribute() { }
    }

    [AttributeUsageAttribute(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspMinimalApiGroupAttribute : Attribute {
        public AspMinimalApiGroupAttribute() { }
    }

    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspMinimalApiHandlerAttribute : Attribute {
        public AspMinimalApiHandlerAttribute() { }
    }

    /// <summary>
    /// The only Asp attribute here with AllowMultiple, so one method can declare several endpoints,
    /// each with its own set of named properties.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method, AllowMultiple = true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class AspMinimalApiImplicitEndpointDeclarationAttribute : Attribute {
        public string HttpVerb { get; set; }
        public string RouteTemplate { get; set; }
        /// <summary>
        /// Being of type Type, this is given as a typeof expression; the other three properties are
        /// plain strings, and QueryParameters is one string rather than a list.
        /// </summary>
        public Type BodyType { get; set; }
        public string QueryParameters { get; set; }
        public AspMinimalApiImplicitEndpointDeclarationAttribute() { }
    }

    /// <summary>
    /// Allowed on properties, fields and parameters; with the parameterless constructor, Name stays
    /// null.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class HtmlElementAttributesAttribute : Attribute {
        public HtmlElementAttributesAttribute() { }
        public HtmlElementAttributesAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class HtmlAttributeValueAttribute : Attribute {
        /// <summary>
        /// Unlike HtmlElementAttributesAttribute, a name must always be passed, and it is fixed
        /// once constructed.
        /// </summary>
        public HtmlAttributeValueAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorSectionAttribute : Attribute { public RazorSectionAttribute() { } }

    /// <summary>
    /// Assembly-level and repeatable, so one assembly can list several namespaces, one attribute
    /// each.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorImportNamespaceAttribute : Attribute {
        public RazorImportNamespaceAttribute(string name) {
            Name = name;
        }
        public string Name { get; }
    }

    [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple=true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorInjectionAttribute : Attribute {
        /// <summary>
        /// Both values are plain strings, so the type is named by text rather than by a Type
        /// object.
        /// </summary>
        public RazorInjectionAttribute(string type, string fieldName) {
            Type=type;
            FieldName=fieldName;
        }
        public string Type { get; }
        public string FieldName { get; }
    }

    [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple=true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorDirectiveAttribute : Attribute {
        public RazorDirectiveAttribute(string directive) {
            Directive=directive;
        }
        public string Directive { get; }
    }

    /// <summary>
    /// Repeatable at assembly level; its two constructors let an entry name a base type alone or
    /// pair it with a page name.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Assembly, AllowMultiple = true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorPageBaseTypeAttribute : Attribute {
        /// <summary>
        /// With this constructor PageName stays null.
        /// </summary>
        public RazorPageBaseTypeAttribute(string baseType) {
            BaseType=baseType;
        }
        public RazorPageBaseTypeAttribute(string baseType, string pageName) {
            BaseType=baseType;
            PageName=pageName;
        }
        public string BaseType { get; }
        public string PageName { get; }
    }

    [AttributeUsageAttribute(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorHelperCommonAttribute : Attribute { public RazorHelperCommonAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Property)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorLayoutAttribute : Attribute { public RazorLayoutAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorWriteLiteralMethodAttribute : Attribute { public RazorWriteLiteralMethodAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorWriteMethodAttribute : Attribute { public RazorWriteMethodAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class RazorWriteMethodParameterAttribute : Attribute { public RazorWriteMethodParameterAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Class)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class XamlItemsControlAttribute : Attribute { public XamlItemsControlAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Property)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class XamlItemBindingOfItemsControlAttribute : Attribute { public XamlItemBindingOfItemsControlAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Property)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class XamlItemStyleOfItemsControlAttribute : Attribute { public XamlItemStyleOfItemsControlAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class XamlOneWayBindingModeByDefaultAttribute : Attribute { public XamlOneWayBindingModeByDefaultAttribute() { } }

    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class XamlTwoWayBindingModeByDefaultAttribute : Attribute { public XamlTwoWayBindingModeByDefaultAttribute() { } }

    /// <summary>
    /// The only attribute in this group that accepts interfaces as targets; it is repeatable, so
    /// one target can list several subject types.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Interface,
        AllowMultiple = true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class TestSubjectAttribute : System.Attribute
    {
        /// <summary>
        /// Get-only and set once by the constructor, from a typeof argument.
        /// </summary>
        public Type Subject { get; }

        public TestSubjectAttribute(Type subject)
        {
            Subject = subject;
        }
    }

    /// <summary>
    /// Applies to generic type parameters, such as the T in a generic class or method, and carries
    /// no data.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.GenericParameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    sealed class MeansTestSubjectAttribute : System.Attribute {
        public MeansTestSubjectAttribute() { }
    }
}
