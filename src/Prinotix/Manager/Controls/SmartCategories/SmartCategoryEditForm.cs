/*
 * Edits a copy of a saved search request in a dialog and raises preview requests while the user
 * types. Every control change goes through OnQueryChanged, which refreshes enabled states, status
 * text and the OK button, then restarts a 600 ms timer whose tick calls RunPreview. For an AI
 * search whose text or language differs from the saved request, the preview waits: RunPreview
 * starts the translation and sets a flag, and the translation's Changed handler fires the preview
 * once it is done or failed. The Request property rebuilds the result from the saved copy and the
 * current controls, adding the live translation when the saved one no longer matches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Forms;
using Prinotix.Drawing;
using Prinotix.Manager.Localization.Properties;
using static Prinotix.Shared.AssetAIQuery;

namespace Prinotix.Manager.Controls.SmartCategories;
using Prinotix.Manager.Localization.Properties;

internal sealed partial class SmartCategoryEditForm : MetroForm
{
    /// <summary>
    /// Mode and field bits are cleared from the saved flags by BuildFlags and then set again from
    /// the controls; every other saved bit passes through unchanged.
    /// </summary>
    private const SearchFlags ModeFlags = SearchFlags.String | SearchFlags.SmartCategory | SearchFlags.CustomRegex | SearchFlags.Regex;
    private const SearchFlags FieldFlags = SearchFlags.FileName | SearchFlags.UserComment | SearchFlags.Categories | SearchFlags.ByFilePaths | SearchFlags.EverywhereDatabase;

    private readonly SearchRequest _saved;
    private readonly PluginContext _properties;
    private readonly AiQueryTranslation _translation;
    private readonly System.Windows.Forms.Timer _previewTimer = new()
    {
        Interval = 600
    };

    /// <summary>
    /// Holds the last non-AI text mode. It is kept while AI search is selected, so switching back
    /// restores it, and BuildFlags ORs it in either way.
    /// </summary>
    private SearchFlags _textMode;
    private string? _aiLanguage;
    /// <summary>
    /// True while LoadRequest fills the controls, so OnQueryChanged ignores the change events this
    /// raises.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set by RunPreview when a preview had to wait for the translation. The Changed handler clears
    /// it and fires the preview once the translation is finished.
    /// </summary>
    private bool _previewAfterTranslation;

    public SmartCategoryEditForm(
        SearchRequest saved,
        bool allowAiSearch,
        PluginContext properties,
        Func<string, string?, TextQueryResult?> queryAiText)
    {
        InitializeComponent();
        ApplyLocalization();
        _saved = saved.Clone();
        _properties = properties;
        _translation = new AiQueryTranslation(queryAiText, this);
        // Each translation state change refreshes the status lines and the OK button, because both
        // depend on whether the translation is still pending.
        _translation.Changed += (_, _) =>
        {
            UpdateStatus();
            UpdateOkState();
            if (_previewAfterTranslation && IsTranslationFinished)
            {
                _previewAfterTranslation = false;
                FirePreview();
            }
        };

        ShowIcon = false;
        // The range is in percent, so the slider spans similarities from 0.10 to 0.75.
        trackBarSimilarity.Minimum = 10;
        trackBarSimilarity.Maximum = 75;
        // The handlers below are attached only after this call, so loading the controls raises no
        // preview.
        LoadRequest(_saved, allowAiSearch);

        ColorTheme.SetColor(this, false);
        UseDarkTheme = ColorTheme.UseDarkTheme;
        labelStatus.ForeColor = Colors.GetOffsetColor(ForeColor, -40);

        buttonOk.Click += (_, _) => CloseWith(DialogResult.OK);
        buttonCancel.Click += (_, _) => CloseWith(DialogResult.Cancel);
        // Text, mode and language changes reset the translation, because the translation depends
        // on the text and language.
        textBoxQuery.TextChanged += (_, _) => OnQueryChanged(retranslate: true);
        comboMode.SelectedIndexChanged += (_, _) =>
        {
            // Choosing AI search leaves _textMode untouched, so the previous text mode survives a
            // round trip through AI.
            if (comboMode.SelectedData is SearchFlags mode && mode != SearchFlags.AiSearch)
            {
                _textMode = mode;
            }

            OnQueryChanged(retranslate: true);
        };
        foreach (var checkBox in FieldCheckBoxes.Keys)
        {
            // Field and similarity changes reuse the current translation and only restart the
            // preview timer.
            checkBox.CheckedChanged += (_, _) => OnQueryChanged(retranslate: false);
        }

        trackBarSimilarity.ValueChanged += (_, _) =>
        {
            UpdateSimilarityText();
            OnQueryChanged(retranslate: false);
        };

        languageButton.DropDownOpening += (_, _) =>
            AiSearchLanguageMenuBuilder.Populate(languageButton, _properties, _aiLanguage, value =>
            {
                _aiLanguage = value;
                UpdateLanguageText();
                OnQueryChanged(retranslate: true);
            });

        // The timer is one-shot: it stops before previewing, so each burst of edits yields a
        // single preview.
        _previewTimer.Tick += (_, _) =>
        {
            _previewTimer.Stop();
            RunPreview();
        };

        Shown += (_, _) =>
        {
            textBoxQuery.SelectAll();
            textBoxQuery.Focus();
        };
    }

    public event EventHandler<SearchRequest>? PreviewRequested;

    public bool PreviewStarted { get; private set; }

    public SearchRequest Request
    {
        get
        {
            // Built fresh on each read from the saved copy, so repeated reads never accumulate
            // earlier edits.
            var result = _saved.Clone();
            result.Text = textBoxQuery.Text.Trim();
            result.Flags = BuildFlags();
            result.AiLanguage = _aiLanguage;
            if (result.IsAiSearch)
            {
                // A slider value of 35 gives 0.35. For non-AI searches the similarity is left as
                // the saved copy had it.
                result.AiMinSimilarity = trackBarSimilarity.Value / 100f;
            }

            // The live translation is applied unless AI search is selected and the trimmed text
            // and language still match the saved request. In that case the saved translation is
            // kept.
            if (!IsAiSearchSelected || !IsSavedTranslationValid())
            {
                _translation.ApplyTo(result);
            }
            return result;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
            // The timer is not added to components, so it needs its own disposal.
            _previewTimer.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Returns a new dictionary on each access, keyed by the same five check boxes.
    /// </summary>
    private Dictionary<System.Windows.Forms.CheckBox, SearchFlags> FieldCheckBoxes => new()
    {
        [checkBoxName] = SearchFlags.FileName,
        [checkBoxFullPath] = SearchFlags.ByFilePaths,
        [checkBoxDescription] = SearchFlags.UserComment,
        [checkBoxCategories] = SearchFlags.Categories,
        [checkBoxEverywhere] = SearchFlags.EverywhereDatabase
    };

    private bool IsAiSearchSelected => comboMode.SelectedData is SearchFlags mode && mode == SearchFlags.AiSearch;

    private void ApplyLocalization()
    {
        Text = Resources.SmartCategoryEditForm_Title;
        labelQuery.Text = Resources.SmartCategoryForm_QueryText;
        labelMode.Text = Resources.SmartCategoryForm_QueryType;
        labelFields.Text = Resources.SmartCategoryForm_QueryFields;
        labelLanguage.Text = Resources.SmartCategoryForm_QueryLanguage;
        labelSimilarity.Text = Resources.SmartCategoryForm_QuerySimilarity;

        checkBoxName.Text = Resources.Common_Name;
        checkBoxFullPath.Text = Resources.ExplorerToolStrip_FullPath;
        checkBoxDescription.Text = Resources.Forms_ColumnDescription;
        checkBoxCategories.Text = Resources.TreeViewMethods_CategoriesSplitterTitle;
        checkBoxEverywhere.Text = Resources.SearchToolStrip_Everywhere;

        toolTip1.SetToolTip(checkBoxName, Resources.SearchToolStrip_SearchByNameTooltip);
        toolTip1.SetToolTip(checkBoxFullPath, Resources.SearchToolStrip_SearchByFullPathTooltip);
        toolTip1.SetToolTip(checkBoxDescription, Resources.SearchToolStrip_SearchByDescriptionTooltip);
        toolTip1.SetToolTip(checkBoxCategories, Resources.SearchToolStrip_SearchInCategoriesTooltip);
        toolTip1.SetToolTip(checkBoxEverywhere, Resources.SearchToolStrip_SearchEverywhereTooltip);

        buttonOk.Text = Resources.Common_OK;
        buttonCancel.Text = Resources.Common_Cancel;
    }

    private void LoadRequest(SearchRequest request, bool allowAiSearch)
    {
        _loading = true;
        try
        {
            var flags = request.Flags;
            // When several mode bits are set, Regex wins, then CustomRegex, then SmartCategory.
            // For example, CustomRegex|Regex loads as Regex.
            _textMode = flags.HasFlag(SearchFlags.Regex)
                ? SearchFlags.Regex
                : flags.HasFlag(SearchFlags.CustomRegex)
                    ? SearchFlags.CustomRegex
                    : flags.HasFlag(SearchFlags.SmartCategory)
                        ? SearchFlags.SmartCategory
                        : SearchFlags.String;

            comboMode.Items.Clear();
            // The AI item is also added when the saved request is already an AI search, so such a
            // category can still be edited when AI search is otherwise not allowed.
            if (allowAiSearch || request.IsAiSearch)
            {
                comboMode.AddItem(Resources.SearchToolStrip_AiSearch, SearchFlags.AiSearch);
            }

            comboMode.AddItem(Resources.ExplorerToolStrip_And, SearchFlags.String);
            comboMode.AddItem(Resources.ExplorerToolStrip_Or, SearchFlags.SmartCategory);
            comboMode.AddItem(Resources.ExplorerToolStrip_Advanced, SearchFlags.CustomRegex);
            comboMode.AddItem(Resources.ExplorerToolStrip_Regex, SearchFlags.Regex);
            comboMode.SelectItem(request.IsAiSearch ? SearchFlags.AiSearch : _textMode);

            foreach (var item in FieldCheckBoxes)
            {
                item.Key.Checked = flags.HasFlag(item.Value);
            }

            textBoxQuery.Text = request.Text ?? string.Empty;
            _aiLanguage = request.AiLanguage;
            UpdateLanguageText();
            var minSimilarity = request.AiMinSimilarity ?? FilterSimilarObjects.TextFilterMinSimilarity;
            // A stored similarity of 0.2 becomes slider value 20, and an unset value falls back to
            // the library default.
            trackBarSimilarity.SetValue((int)Math.Round(minSimilarity * 100f));
            UpdateSimilarityText();
        }
        finally
        {
            _loading = false;
        }

        // These run after _loading is cleared, so the state reflects the fully loaded controls.
        UpdateModeState();
        UpdateStatus();
        UpdateOkState();
    }

    private SearchFlags BuildFlags()
    {
        // If the saved flags are Regex|FileName plus an unrelated bit X, and the user picks String
        // and Categories, the result is X|String|Categories.
        var flags = _saved.Flags & ~(ModeFlags | FieldFlags | SearchFlags.AiSearch);
        flags |= _textMode;
        foreach (var item in FieldCheckBoxes)
        {
            if (item.Key.Checked)
            {
                flags |= item.Value;
            }
        }

        if (IsAiSearchSelected)
        {
            flags |= SearchFlags.AiSearch;
        }

        return flags;
    }

    /// <summary>
    /// Text is compared after trimming, and a null language equals an empty one. A saved " red car"
    /// matches a typed "red car ", but "Red car" does not.
    /// </summary>
    private bool IsSavedTranslationValid() =>
        _saved.IsAiSearch &&
        string.Equals(textBoxQuery.Text.Trim(), _saved.Text?.Trim(), StringComparison.Ordinal) &&
        string.Equals(_aiLanguage ?? string.Empty, _saved.AiLanguage ?? string.Empty, StringComparison.Ordinal);

    /// <summary>
    /// State None counts as pending, so OK stays disabled until the preview timer has started the
    /// translation and it has ended. A Failed translation releases the button.
    /// </summary>
    private bool IsTranslationPending => IsAiSearchSelected && !IsSavedTranslationValid() &&
                                         !string.IsNullOrWhiteSpace(textBoxQuery.Text) &&
                                         (_translation.State == AiQueryTranslation.TranslationState.None ||
                                          _translation.IsPending);

    private void OnQueryChanged(bool retranslate)
    {
        if (_loading)
        {
            return;
        }

        UpdateModeState();
        if (retranslate)
        {
            _previewAfterTranslation = false;
            _translation.Reset();
        }

        UpdateStatus();
        UpdateOkState();
        // Restarting the timer debounces edits: typing three letters 200 ms apart runs one preview
        // 600 ms after the last letter.
        _previewTimer.Stop();
        _previewTimer.Start();
    }

    private void RunPreview()
    {
        if (IsDisposed || string.IsNullOrWhiteSpace(textBoxQuery.Text))
        {
            return;
        }

        // Only a changed AI query waits here. It starts the translation once, on the first wait,
        // and later ticks just re-arm the flag.
        if (IsAiSearchSelected && !IsSavedTranslationValid() && !IsTranslationFinished)
        {
            _previewAfterTranslation = true;
            if (_translation.State == AiQueryTranslation.TranslationState.None)
            {
                _translation.Start(textBoxQuery.Text, _aiLanguage);
            }
            return;
        }

        FirePreview();
    }

    private bool IsTranslationFinished => _translation.State is
        AiQueryTranslation.TranslationState.Done or
        AiQueryTranslation.TranslationState.Failed;

    private void FirePreview()
    {
        if (IsDisposed || string.IsNullOrWhiteSpace(textBoxQuery.Text))
        {
            return;
        }

        // Request may still carry the saved translation, so for a changed AI query without a
        // finished live translation it is cleared here and the preview never shows a translation
        // of different text.
        var request = Request;
        if (request.IsAiSearch && !IsSavedTranslationValid() &&
            _translation.State != AiQueryTranslation.TranslationState.Done)
        {
            request.AiSourceLanguage = null;
            request.AiTranslatedText = null;
        }

        // Lets the caller know a preview was shown, for example so it can restore the list after
        // the dialog closes.
        PreviewStarted = true;
        PreviewRequested?.Invoke(this, request);
    }

    private void UpdateModeState()
    {
        var aiSearch = IsAiSearchSelected;
        foreach (var checkBox in FieldCheckBoxes.Keys)
        {
            checkBox.Enabled = !aiSearch;
        }

        languageButton.Enabled = aiSearch;
        trackBarSimilarity.Enabled = aiSearch;
        labelSimilarityValue.Enabled = aiSearch;
    }

    private void UpdateLanguageText()
    {
        languageButton.Text = AiSearchLanguageMenuBuilder.DisplayTextFor(_aiLanguage, _properties);
    }

    private void UpdateSimilarityText()
    {
        labelSimilarityValue.Text = $"{trackBarSimilarity.Value}%";
    }

    private void UpdateStatus()
    {
        // The preview hint is always the first line, and AI translation details are appended below
        // it.
        var lines = new List<string> { Resources.SmartCategoryEditForm_PreviewHint };

        if (IsAiSearchSelected && !string.IsNullOrWhiteSpace(textBoxQuery.Text))
        {
            if (IsSavedTranslationValid())
            {
                AddTranslationLines(lines, _saved.AiSourceLanguage, _saved.AiTranslatedText);
            }
            else if (IsTranslationPending)
            {
                lines.Add($"{Resources.SmartCategoryForm_QueryLanguage} {Resources.SmartCategoryForm_Translating}");
            }
            else
            {
                AddTranslationLines(lines, _translation.SourceLanguage, _translation.TranslatedText);
                if (_translation.State == AiQueryTranslation.TranslationState.Failed)
                {
                    lines.Add(Resources.SmartCategoryForm_TranslationFailed);
                }
            }
        }

        labelStatus.Text = string.Join(Environment.NewLine, lines);
    }

    private void AddTranslationLines(List<string> lines, string? language, string? translated)
    {
        if (!string.IsNullOrWhiteSpace(language))
        {
            lines.Add($"{Resources.SmartCategoryForm_QueryLanguage} {AiSearchLanguages.DisplayNameFor(language)}");
        }

        var source = textBoxQuery.Text.Trim();
        // The translated text is shown only when it differs from the typed query ignoring case.
        // Translating "Cat" to "cat" adds no line.
        if (!string.IsNullOrWhiteSpace(translated) &&
            !string.Equals(translated, source, StringComparison.OrdinalIgnoreCase))
        {
            lines.Add($"{Resources.SmartCategoryForm_QueryText} {source} → {translated}");
        }
    }

    private bool CanSave() => !string.IsNullOrWhiteSpace(textBoxQuery.Text) && !IsTranslationPending;

    private void UpdateOkState()
    {
        buttonOk.Enabled = CanSave();
    }

    private void CloseWith(DialogResult result)
    {
        // Repeats the OK-button check, so OK never closes the dialog while the query is empty or a
        // translation is pending.
        if (result == DialogResult.OK && !CanSave())
        {
            return;
        }

        // Stopping the timer keeps a pending tick from raising a preview after the dialog has
        // closed.
        _previewTimer.Stop();
        DialogResult = result;
        Close();
    }
}
