using System;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// A page of <see cref="FormWizard"/>: shown by <see cref="ShowPage"/>, it asks the wizard to move on
    /// through <see cref="ButtonPress"/>.
    /// </summary>
    public interface WizardPage
    {
        event Action<ActionType> ButtonPress;

        Prinotix.Forms.Button DefaultButton { get; }

        void ShowPage();
    }

    /// <summary>
    /// What a wizard page asks of <see cref="FormWizard"/>.
    /// </summary>
    public enum ActionType
    {
        Next,
        Back,
        Cancel
    }
}
