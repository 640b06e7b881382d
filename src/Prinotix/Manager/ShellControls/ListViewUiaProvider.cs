/*
 * Serves UI Automation clients a minimal element for a WinForms control's window: it reports a
 * List control type, offers no control patterns and answers a few properties from the owning
 * control. Most members first check that the provider was not invalidated and that the control
 * still owns the same live handle. If not, they throw ElementNotAvailableException, so clients see
 * a stale element instead of reading a disposed control.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;

// ReSharper disable once CheckNamespace
namespace Prinotix.Manager.ShellControls
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class ListViewUiaProvider : StandardOleMarshalObject, IRawElementProviderSimple
    {
        private readonly Control _owner;
        private readonly IntPtr _handle;
        private bool _invalidated;
 
        /// <summary>
        /// Requires an owner and a nonzero handle. The handle is fixed here, so a recreated window
        /// makes this provider unavailable.
        /// </summary>
        internal ListViewUiaProvider(Control owner, IntPtr handle)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            if (handle == IntPtr.Zero)
                throw new ArgumentException("A live control window is required.", nameof(handle));
            _handle = handle;
        }
 
        internal void Invalidate() => _invalidated = true;
 
        private void EnsureAvailable()
        {
            if (_invalidated || _owner.IsDisposed || !_owner.IsHandleCreated
                || _owner.Handle != _handle)
                throw new ElementNotAvailableException();
        }

        /// <summary>
        /// Reads no control state and skips EnsureAvailable, so it still answers after
        /// invalidation.
        /// </summary>
        ProviderOptions IRawElementProviderSimple.ProviderOptions =>
            ProviderOptions.ServerSideProvider | ProviderOptions.UseComThreading;
 
        IRawElementProviderSimple IRawElementProviderSimple.HostRawElementProvider
        {
            get
            {
                EnsureAvailable();
                return AutomationInteropProvider.HostProviderFromHandle(_handle);
            }
        }
 
        object IRawElementProviderSimple.GetPatternProvider(int patternId)
        {
            EnsureAvailable();
            return null;
        }
 
        object IRawElementProviderSimple.GetPropertyValue(int propertyId)
        {
            EnsureAvailable();
            if (propertyId == AutomationElementIdentifiers.NameProperty.Id)
                return _owner.AccessibleName ?? _owner.Name;
            if (propertyId == AutomationElementIdentifiers.ControlTypeProperty.Id)
                return ControlType.List.Id;
            if (propertyId == AutomationElementIdentifiers.FrameworkIdProperty.Id)
                return "WinForm";
            if (propertyId == AutomationElementIdentifiers.IsControlElementProperty.Id
                || propertyId == AutomationElementIdentifiers.IsContentElementProperty.Id)
                return true;
            if (propertyId == AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id)
                return _owner.CanSelect;
            if (propertyId == AutomationElementIdentifiers.HasKeyboardFocusProperty.Id)
                return _owner.Focused;
            if (propertyId == AutomationElementIdentifiers.IsEnabledProperty.Id)
                return _owner.Enabled;
            if (propertyId == AutomationElementIdentifiers.AutomationIdProperty.Id)
                return _owner.Name;
            // Returning null for other properties lets UI Automation take them from the host
            // provider that HostRawElementProvider returns.
            return null;
        }
    }
}
