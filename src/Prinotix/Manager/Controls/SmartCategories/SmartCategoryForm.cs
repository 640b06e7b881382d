using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Drawing;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Resources;
using static Prinotix.Shared.AssetAIQuery;

namespace Prinotix.Manager.Controls.SmartCategories
{
    using Prinotix.Manager.Localization.Properties;
    internal sealed partial class SmartCategoryForm : MetroForm
    {
        /// <summary>
        /// Number of AI icon matches requested; the picker lists at most this many suggestions plus
        /// a skip entry.
        /// </summary>
        private const int IconSuggestions = 11;
        /// <summary>
        /// Two pixel sizes are loaded per icon: this one for the split button face, IconMenuSize
        /// for the drop-down entries.
        /// </summary>
        private const int IconButtonSize = 24;
        private const int IconMenuSize = 20;

        private readonly SearchRequest _request;
        private readonly ColorProvider.ColorProvider _colorProvider;
        private readonly Image _defaultIcon;
        private readonly TreeviewCategory _parentTree;
        private CancellationTokenSource _iconCancellation;
        private readonly AiQueryTranslation _translation;

        public SmartCategoryForm(
            TreeviewAsset sourceTree,
            SearchRequest request,
            Func<string, string, TextQueryResult> queryAiText,
            ColorProvider.ColorProvider colorProvider)
        {
            InitializeComponent();
            ApplyLocalization();

            // Works on a copy so edits made elsewhere to the caller's request after the dialog
            // opens do not change what is summarised or saved.
            _request = request.Clone();
            _translation = new AiQueryTranslation(queryAiText, this);
            _translation.Changed += (s, e) =>
            {
                UpdateQueryDescription();
                UpdateApplyState();
            };
            _colorProvider = colorProvider;
            _defaultIcon = ImageResources.search;
            ShowIcon = false;
            iconButton.Image = _defaultIcon;
            // Uses the raw request text, not the translation, as the initial name; an empty or
            // null query leaves the name blank, so Apply starts disabled.
            textBoxName.Text = request.Text?.Trim() ?? string.Empty;

            _parentTree = CreateParentTree(sourceTree);
            panelParentTree.Controls.Add(_parentTree);
            var parentFilter = new CategoriesNodeFilter { Dock = DockStyle.Fill };
            parentFilter.SetTreeView(_parentTree);
            panelParentFilter.Controls.Add(parentFilter);
            groupBoxQueryTitle.Resize += (s, e) => UpdateQueryHeight();
            UpdateQueryDescription();

            ColorTheme.SetColor(this);
            UseDarkTheme = ColorTheme.UseDarkTheme;
            _parentTree.BackColor = _parentTree.BackColor.GetOffsetColor(20);
            labelQuery.ForeColor = ForeColor.GetOffsetColor(-40);

            buttonApply.Click += (s, e) => CloseWith(DialogResult.OK);
            buttonCancel.Click += (s, e) => CloseWith(DialogResult.Cancel);
            textBoxName.TextChanged += (s, e) => UpdateApplyState();
            UpdateApplyState();
            // Icon lookup and translation start only once the form is shown, so their results
            // arrive at a window that exists and can be invoked on.
            Shown += (s, e) =>
            {
                SuggestIcons();
                RequestTranslation();
                textBoxName.SelectAll();
                textBoxName.Focus();
            };
        }

        public string CategoryName => textBoxName.Text.Trim();

        /// <summary>
        /// Returns 0 when nothing is selected or the selection is not a FolderBase, which callers
        /// treat as no parent.
        /// </summary>
        public long ParentDbIndex => (_parentTree.SelectedNode as FolderBase)?.DbIndex ?? 0L;

        public long IconId { get; private set; }

        /// <summary>
        /// Each read returns a fresh clone with the current translation applied; the stored
        /// _request itself is never changed by translation.
        /// </summary>
        public SearchRequest Request
        {
            get
            {
                var request = _request.Clone();
                _translation.ApplyTo(request);
                return request;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                // Cancels a pending icon search so its continuation skips ApplySuggestions instead
                // of touching disposed controls.
                _iconCancellation?.Cancel();
                _iconCancellation?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void ApplyLocalization()
        {
            Text = Resources.SmartCategoryForm_Title;
            labelName.Text = Resources.SmartCategoryForm_Name;
            labelParent.Text = Resources.SmartCategoryForm_Parent;
            groupBoxQueryTitle.Text = Resources.SmartCategoryForm_Query;
            toolTip1.SetToolTip(iconButton, Resources.SmartCategoryForm_IconTooltip);
            buttonApply.Text = Resources.Common_Apply;
            buttonCancel.Text = Resources.Common_Cancel;
        }

        /// <summary>
        /// Rechecks CanApply because Enter reaches Apply through AcceptButton, so the button's
        /// enabled state alone is not relied on.
        /// </summary>
        private void CloseWith(DialogResult result)
        {
            if (result == DialogResult.OK && !CanApply())
            {
                return;
            }

            DialogResult = result;
            Close();
        }

        private bool CanApply()
        {
            return CategoryName.Length > 0 && !IsTranslationPending;
        }

        /// <summary>
        /// An AI search counts as pending even before translation starts, which keeps Apply
        /// disabled during the gap between the constructor and Shown.
        /// </summary>
        private bool IsTranslationPending
        {
            get
            {
                return _request.IsAiSearch
                    && (_translation.State == AiQueryTranslation.TranslationState.None || _translation.IsPending);
            }
        }

        private void UpdateApplyState()
        {
            buttonApply.Enabled = CanApply();
        }

        /// <summary>
        /// Builds a separate tree from clones, so filtering and selection here never alter the
        /// source tree's nodes.
        /// </summary>
        private static TreeviewCategory CreateParentTree(TreeviewAsset sourceTree)
        {
            var tree = new TreeviewCategory(sourceTree.Plugin, sourceTree.Type)
            {
                Dock = DockStyle.Fill,
                CheckBoxes = false,
                MultiplySelection = false,
                AllowDrop = false,
                HideSelection = false,
                Scrollable = true
            };

            // Images are cloned one by one under their original keys so node image keys still
            // resolve and the two trees share no Image instances.
            tree.ImageList.Images.Clear();
            for (int i = 0; i < sourceTree.ImageList.Images.Count; i++)
            {
                tree.ImageList.Images.Add(
                    sourceTree.ImageList.Images.Keys[i],
                    (Image)sourceTree.ImageList.Images[i].Clone());
            }

            // Only top-level candidates are cloned; a rejected node is dropped together with its
            // whole subtree, even if it contains Favorites descendants.
            foreach (TreeNode source in sourceTree.Nodes)
            {
                if (!IsParentCandidate(source))
                {
                    continue;
                }

                var clone = (TreeNode)source.Clone();
                RemoveNonParents(clone);
                tree.Nodes.Add(clone);
            }

            tree.Name = sourceTree.Type.ToString() + "SmartCategory";
            tree.ContextMenuStrip = sourceTree.ContextMenuStrip;
            tree.NodeMouseClick += Tree_NodeMouseClick;
            return tree;
        }

        /// <summary>
        /// Alt+click clears the selection so the user can choose no parent, which makes
        /// ParentDbIndex 0.
        /// </summary>
        private static void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node == null || !ModifierKeys.HasFlag(Keys.Alt))
            {
                return;
            }

            var tree = (TreeView)sender;
            tree.SelectedNode = null;
            tree.Refresh();
        }

        private static void RemoveNonParents(TreeNode node)
        {
            void RemoveRecursively(TreeNode currentNode)
            {
                // Candidates are collected into a list before removal because removing from Nodes
                // while enumerating it would invalidate the enumerator.
                var removableNodes = currentNode.Nodes.Cast<TreeNode>()
                    .Where(subNode => !IsParentCandidate(subNode))
                    .ToList();

                foreach (var removableNode in removableNodes)
                {
                    removableNode.Remove();
                }

                // Recurses only into the survivors, so removed branches are not visited.
                foreach (TreeNode childNode in currentNode.Nodes)
                {
                    RemoveRecursively(childNode);
                }
            }

            RemoveRecursively(node);
        }

        /// <summary>
        /// Only plain Favorites folders may be parents; recent, AI favourites and other smart
        /// categories are excluded even though they derive from Favorites.
        /// </summary>
        private static bool IsParentCandidate(TreeNode node)
        {
            return node is Favorites
                   && !(node is RecentAssets)
                   && !(node is AiFavorites)
                   && !(node is SmartCategory);
        }

        private void UpdateQueryDescription()
        {
            labelQuery.Text = DescribeQuery();
            UpdateQueryHeight();
        }

        private void UpdateQueryHeight()
        {
            // Clamped to at least 1 so measuring never gets a zero or negative width when the
            // label is collapsed.
            int contentWidth = Math.Max(
                1,
                labelQuery.Width - labelQuery.Padding.Horizontal);

            int textHeight = TextRenderer.MeasureText(
                labelQuery.Text,
                labelQuery.Font,
                new Size(contentWidth, int.MaxValue),
                TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak).Height;

            // The header height is whatever the group box uses outside its display rectangle, so
            // it follows the font and theme rather than a fixed number.
            int groupHeaderHeight = groupBoxQueryTitle.Height - groupBoxQueryTitle.DisplayRectangle.Height;
            int height = panelQueryTitle.Padding.Vertical
                         + groupHeaderHeight
                         + labelQuery.Padding.Vertical
                         + textHeight
                         + 4;

            // Assigning only on change avoids a relayout loop, since resizing the panel resizes
            // the group box, which raises Resize and calls back here.
            if (panelQueryTitle.Height != height)
            {
                panelQueryTitle.Height = height;
            }
        }

        private string DescribeQuery()
        {
            var request = _request;
            var query = request.Text?.Trim() ?? string.Empty;
            var content = new List<string>();
            if (request.IsAiSearch)
            {
                content.Add($"{Resources.SmartCategoryForm_QueryType} {Resources.SearchToolStrip_AiSearch}");
                var translated = _translation.TranslatedText;
                // Shows "query → translation" only when the translation differs ignoring case;
                // e.g. "chair" and "Chair" display just "chair".
                var displayedQuery = !string.IsNullOrWhiteSpace(translated)
                                     && !string.Equals(translated, query, StringComparison.OrdinalIgnoreCase)
                    ? $"{query} → {translated}"
                    : query;
                content.Add($"{Resources.SmartCategoryForm_QueryText} {displayedQuery}");
                if (IsTranslationPending)
                {
                    content.Add($"{Resources.SmartCategoryForm_QueryLanguage} {Resources.SmartCategoryForm_Translating}");
                }
                else
                {
                    // The language detected by translation wins over the request's setting; if
                    // neither resolves to a display name, the language line is left out.
                    var language = _translation.SourceLanguage ?? request.EffectiveAiLanguage;
                    var languageName = string.IsNullOrWhiteSpace(language)
                        ? null
                        : AiSearchLanguages.DisplayNameFor(language);
                    if (!string.IsNullOrWhiteSpace(languageName))
                    {
                        content.Add($"{Resources.SmartCategoryForm_QueryLanguage} {languageName}");
                    }
                }
                if (request.AiMinSimilarity.HasValue)
                {
                    // Similarity is a fraction shown as a percent: 0.725 becomes 73%.
                    content.Add($"{Resources.SmartCategoryForm_QuerySimilarity} {Math.Round(request.AiMinSimilarity.Value * 100.0f)}%");
                }
                if (_translation.State == AiQueryTranslation.TranslationState.Failed)
                {
                    content.Add(Resources.SmartCategoryForm_TranslationFailed);
                }
                return string.Join(Environment.NewLine, content);
            }
            var flags = request.Flags;

            // Mode precedence is Regex, then Advanced, then Or; if none is set the query is shown
            // as And.
            string queryType = flags.HasFlag(SearchFlags.Regex) ? Resources.ExplorerToolStrip_Regex :
                flags.HasFlag(SearchFlags.Advanced) ? Resources.ExplorerToolStrip_Advanced :
                flags.HasFlag(SearchFlags.Or) ? Resources.ExplorerToolStrip_Or : Resources.ExplorerToolStrip_And;

            var scopes = new List<string>();
            if (flags.HasFlag(SearchFlags.Name)) scopes.Add(Resources.Common_Name);
            if (flags.HasFlag(SearchFlags.Path)) scopes.Add(Resources.ExplorerToolStrip_FullPath);
            if (flags.HasFlag(SearchFlags.Description)) scopes.Add(Resources.Forms_ColumnDescription);
            if (flags.HasFlag(SearchFlags.Tags)) scopes.Add(Resources.TreeViewMethods_CategoriesSplitterTitle);
            if (flags.HasFlag(SearchFlags.Everywhere)) scopes.Add(Resources.SearchToolStrip_Everywhere);

            content.Add($"{Resources.SmartCategoryForm_QueryType} {queryType}");
            content.Add($"{Resources.SmartCategoryForm_QueryText} {query}");
            if (scopes.Count > 0)
            {
                content.Add($"{Resources.SmartCategoryForm_QueryFields} {string.Join(", ", scopes)}");
            }

            return string.Join(Environment.NewLine, content);
        }

        private void RequestTranslation()
        {
            if (_request.IsAiSearch)
            {
                _translation.Start(_request.Text, _request.EffectiveAiLanguage);
            }
        }

        private void SuggestIcons()
        {
            // Cancels any earlier lookup first so a slower, stale result cannot overwrite the
            // newer one.
            _iconCancellation?.Cancel();
            _iconCancellation = new CancellationTokenSource();
            var cancellation = _iconCancellation.Token;
            var query = _request.Text?.Trim();
            var provider = _colorProvider;
            // With no provider, query or icon index the picker still gets its skip entry and the
            // default icon through the empty path.
            if (provider == null || string.IsNullOrWhiteSpace(query) || !IconAiIndex.IsAvailable)
            {
                ApplySuggestions(Array.Empty<long>(), new Dictionary<string, Image>(), new Dictionary<string, Image>());
                return;
            }

            Task.Run(() =>
            {
                var ids = IconAiIndex.Search(provider, query, IconSuggestions, 0.1f, true, cancellation)
                    .Select(match => match.IconId)
                    .ToArray();
                // Images are not loaded when nothing matched or the lookup was cancelled; the null
                // dictionaries are replaced by empty ones on the UI thread.
                if (ids.Length == 0 || cancellation.IsCancellationRequested)
                {
                    return (ids, (Dictionary<string, Image>)null, (Dictionary<string, Image>)null);
                }

                return (
                    ids,
                    provider.IconsLoader.GetImages(ids, IconButtonSize),
                    provider.IconsLoader.GetImages(ids, IconMenuSize)
                );
            }, cancellation).ContinueWith(task =>
            {
                this.InvokeIfNeeded(() =>
                {
                    // The check runs on the UI thread, after marshalling, so it sees disposal or a
                    // newer cancellation that happened while the task ran.
                    if (IsDisposed || cancellation.IsCancellationRequested)
                    {
                        return;
                    }

                    if (task.IsFaulted)
                    {
                        Logging.Instance.Error(task.Exception, $"SmartCategoryForm: icon suggestion for '{query}' failed");
                        return;
                    }

                    var result = task.Result;
                    ApplySuggestions(
                        result.Item1,
                        result.Item2 ?? new Dictionary<string, Image>(),
                        result.Item3 ?? new Dictionary<string, Image>());
                });
            }, TaskScheduler.Default);
        }

        private void ApplySuggestions(long[] ids, Dictionary<string, Image> buttonImages, Dictionary<string, Image> menuImages)
        {
            iconButton.DropDownItems.Clear();
            // Ids without a loaded button image are dropped; the menu image may be missing and
            // then falls back to the button image.
            var available = ids.Where(id => buttonImages.ContainsKey(id.ToString())).ToList();
            if (available.Count == 0)
            {
                SelectIcon(0L, null);
                iconButton.DropDownItems.Add(CreateSkipItem());
                return;
            }

            foreach (var id in available)
            {
                menuImages.TryGetValue(id.ToString(), out var menuImage);
                var buttonImage = buttonImages[id.ToString()];
                var item = new ToolStripMenuItem(string.Empty, menuImage ?? buttonImage)
                {
                    ImageScaling = ToolStripItemImageScaling.None,
                    DisplayStyle = ToolStripItemDisplayStyle.Image
                };
                item.Click += (s, e) => SelectIcon(id, buttonImage);
                iconButton.DropDownItems.Add(item);
            }
            iconButton.DropDownItems.Add(new ToolStripSeparator());
            iconButton.DropDownItems.Add(CreateSkipItem());
            // The first remaining match, in search order, is preselected, so saving without
            // opening the menu uses the top suggestion.
            SelectIcon(available[0], buttonImages[available[0].ToString()]);
        }

        private ToolStripMenuItem CreateSkipItem()
        {
            var item = new ToolStripMenuItem(Resources.SmartCategoryForm_IconSkip, _defaultIcon);
            item.Click += (s, e) => SelectIcon(0L, null);
            return item;
        }

        private void SelectIcon(long iconId, Image image)
        {
            IconId = iconId;
            iconButton.Image = image ?? _defaultIcon;
        }
    }
}
