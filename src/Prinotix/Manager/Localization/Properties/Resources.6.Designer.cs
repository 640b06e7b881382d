namespace Prinotix.Manager.Localization.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    public partial class Resources {
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Элемент удален из панели инструментов.
        /// </summary>
        public static string ExplorerToolStrip_RemoveItemFromToolbarMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_RemoveItemFromToolbarMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на «Переименование нескольких файлов изменит USD ссылки в выбранных материалах.».
        /// </summary>
        public static string ExplorerToolStrip_RenameMultipleFilesMaterials {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_RenameMultipleFilesMaterials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заменить выделение.
        /// </summary>
        public static string ExplorerToolStrip_ReplaceSelectionCaption {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_ReplaceSelectionCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заменить выделенное простым фотометрическим источником Vray?.
        /// </summary>
        public static string ExplorerToolStrip_ReplaceSelectionWithPhotometricLight {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_ReplaceSelectionWithPhotometricLight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заменить выделенное выбранным объектом?.
        /// </summary>
        public static string ExplorerToolStrip_ReplaceSelectionWithPickedObject {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_ReplaceSelectionWithPickedObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновить выбранный файл 3dsmax?.
        /// </summary>
        public static string ExplorerToolStrip_ReplaceUpdateSelected3dsMaxFile {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_ReplaceUpdateSelected3dsMaxFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить/экспортировать выбранные файлы. 
        ///Ctrl+клик = также добавить в избранное.
        ///Shift+клик = исключить выбранное + выбрать следующие файлы..
        /// </summary>
        public static string ExplorerToolStrip_SaveExportSelectedTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SaveExportSelectedTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить изменения в материал из Редактора материалов (MatEditor)?.
        /// </summary>
        public static string ExplorerToolStrip_SaveMaterialFromMatEditor {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SaveMaterialFromMatEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить изменения в выбранные материалы из Редактора материалов (MatEditor)?.
        /// </summary>
        public static string ExplorerToolStrip_SaveMaterialsFromMatEditor {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SaveMaterialsFromMatEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите несколько ассетов для изоляции..
        /// </summary>
        public static string ExplorerToolStrip_SelectFewAssetsToIsolate {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SelectFewAssetsToIsolate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите файлы для объединения..
        /// </summary>
        public static string ExplorerToolStrip_SelectFilesToMergeMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SelectFilesToMergeMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Набор «{0}» пуст..
        /// </summary>
        public static string ExplorerToolStrip_SelectionSetEmptyMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SelectionSetEmptyMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Можно выбрать только один .max файл..
        /// </summary>
        public static string ExplorerToolStrip_SelectOneMaxFileMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SelectOneMaxFileMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать все ассеты для замены?.
        /// </summary>
        public static string ExplorerToolStrip_SimilarityThresholdTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SimilarityThresholdTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Слейт материал.
        /// </summary>
        public static string ExplorerToolStrip_SlateMaterialEditor {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_SlateMaterialEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Слишком много файлов.
        /// </summary>
        public static string ExplorerToolStrip_TooManyFilesCaption {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_TooManyFilesCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрано слишком много файлов для объединения (макс. 100).
        ///Пожалуйста, выберите меньшее количество файлов..
        /// </summary>
        public static string ExplorerToolStrip_TooManyFilesMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_TooManyFilesMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтобы продолжить, выберите некоторые элементы в проводнике..
        /// </summary>
        public static string ExplorerToolStrip_ToProceedSelectItemsMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_ToProceedSelectItemsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} объектов найдены (продолжается ...).
        /// </summary>
        public static string ExternalAssetManager_FoundCountFormat {
            get {
                return ResourceManager.GetString("ExternalAssetManager_FoundCountFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управлять ассетами для {0}.
        /// </summary>
        public static string ExternalAssetManager_ManageAssetsBracketFormat {
            get {
                return ResourceManager.GetString("ExternalAssetManager_ManageAssetsBracketFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление ассетами для 3ds Max-файла {0}.
        /// </summary>
        public static string ExternalAssetManager_ManageAssetsFor3dsMaxFileFormat {
            get {
                return ResourceManager.GetString("ExternalAssetManager_ManageAssetsFor3dsMaxFileFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управлять ассетами в библиотеке материалов {0}.
        /// </summary>
        public static string ExternalAssetManager_ManageAssetsMaterialLibraryFormat {
            get {
                return ResourceManager.GetString("ExternalAssetManager_ManageAssetsMaterialLibraryFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} отсутствует.
        /// </summary>
        public static string ExternalAssetManager_MissingCountFormat {
            get {
                return ResourceManager.GetString("ExternalAssetManager_MissingCountFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} OK.
        /// </summary>
        public static string ExternalAssetManager_OkCountFormat {
            get {
                return ResourceManager.GetString("ExternalAssetManager_OkCountFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Применить изменения и закрыть.
        /// </summary>
        public static string ExternalAssetManagerForm_ApplyChangesAndClose {
            get {
                return ResourceManager.GetString("ExternalAssetManagerForm_ApplyChangesAndClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пожалуйста, закройте диалог ручного исправления ассетов..
        /// </summary>
        public static string ExternalAssetManagerForm_DiscardBlocked {
            get {
                return ResourceManager.GetString("ExternalAssetManagerForm_DiscardBlocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дискард изменения и закрыть.
        /// </summary>
        public static string ExternalAssetManagerForm_DiscardChangesAndClose {
            get {
                return ResourceManager.GetString("ExternalAssetManagerForm_DiscardChangesAndClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пожалуйста, закройте диалог ручного исправления ассетов..
        /// </summary>
        public static string ExternalAssetManagerForm_ExcludeBlocked {
            get {
                return ResourceManager.GetString("ExternalAssetManagerForm_ExcludeBlocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переместить не удалось: .
        /// </summary>
        public static string ExternalAssetManagerForm_MoveFailed {
            get {
                return ResourceManager.GetString("ExternalAssetManagerForm_MoveFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск и привязка:.
        /// </summary>
        public static string ExternalAssetManagerForm_SearchAndRelinkColon {
            get {
                return ResourceManager.GetString("ExternalAssetManagerForm_SearchAndRelinkColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск и привязка...
        /// </summary>
        public static string ExternalAssetManagerForm_SearchAndRelinkEllipsis {
            get {
                return ResourceManager.GetString("ExternalAssetManagerForm_SearchAndRelinkEllipsis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключить из списка.
        /// </summary>
        public static string ExternalAssetManagerFormMenu_ExcludeFromList {
            get {
                return ResourceManager.GetString("ExternalAssetManagerFormMenu_ExcludeFromList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Избранное: {0} файла(ов).
        ///ЛКМ — открыть набор.
        ///ПКМ — контекстное меню для файлов..
        /// </summary>
        public static string Favorites_TooltipFormat {
            get {
                return ResourceManager.GetString("Favorites_TooltipFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Требуется разрешение на операцию: .
        /// </summary>
        public static string FileProcess_AccessDeniedMessage {
            get {
                return ResourceManager.GetString("FileProcess_AccessDeniedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл {0} уже существует..
        /// </summary>
        public static string FileProcess_AlreadyExistsFormat {
            get {
                return ResourceManager.GetString("FileProcess_AlreadyExistsFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл {0} не существует..
        /// </summary>
        public static string FileProcess_DoesNotExistFormat {
            get {
                return ResourceManager.GetString("FileProcess_DoesNotExistFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось переименовать: .
        /// </summary>
        public static string FileProcess_FailedRenameMessage {
            get {
                return ResourceManager.GetString("FileProcess_FailedRenameMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переименовывание.
        /// </summary>
        public static string FileProcess_RenameCaption {
            get {
                return ResourceManager.GetString("FileProcess_RenameCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка переименования.
        /// </summary>
        public static string FileProcess_RenameErrorCaption {
            get {
                return ResourceManager.GetString("FileProcess_RenameErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестная ошибка: .
        /// </summary>
        public static string FileProcess_UnknownErrorMessage {
            get {
                return ResourceManager.GetString("FileProcess_UnknownErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистить условие.
        /// </summary>
        public static string FilterMenu_ClearCondition {
            get {
                return ResourceManager.GetString("FilterMenu_ClearCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата изменения.
        /// </summary>
        public static string FilterMenu_DateModified {
            get {
                return ResourceManager.GetString("FilterMenu_DateModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Раньше.
        /// </summary>
        public static string FilterMenu_EarlierThan {
            get {
                return ResourceManager.GetString("FilterMenu_EarlierThan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Больше.
        /// </summary>
        public static string FilterMenu_LargerThan {
            get {
                return ResourceManager.GetString("FilterMenu_LargerThan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Позже.
        /// </summary>
        public static string FilterMenu_LaterThan {
            get {
                return ResourceManager.GetString("FilterMenu_LaterThan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер.
        /// </summary>
        public static string FilterMenu_Size {
            get {
                return ResourceManager.GetString("FilterMenu_Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пустой.
        /// </summary>
        public static string FilterMenu_SizeEmpty {
            get {
                return ResourceManager.GetString("FilterMenu_SizeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гигантский.
        /// </summary>
        public static string FilterMenu_SizeGigantic {
            get {
                return ResourceManager.GetString("FilterMenu_SizeGigantic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Огромный.
        /// </summary>
        public static string FilterMenu_SizeHuge {
            get {
                return ResourceManager.GetString("FilterMenu_SizeHuge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Большой.
        /// </summary>
        public static string FilterMenu_SizeLarge {
            get {
                return ResourceManager.GetString("FilterMenu_SizeLarge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Средний.
        /// </summary>
        public static string FilterMenu_SizeMedium {
            get {
                return ResourceManager.GetString("FilterMenu_SizeMedium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Малый.
        /// </summary>
        public static string FilterMenu_SizeSmall {
            get {
                return ResourceManager.GetString("FilterMenu_SizeSmall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Крошечный.
        /// </summary>
        public static string FilterMenu_SizeTiny {
            get {
                return ResourceManager.GetString("FilterMenu_SizeTiny", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Меньше.
        /// </summary>
        public static string FilterMenu_SmallerThan {
            get {
                return ResourceManager.GetString("FilterMenu_SmallerThan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Этот месяц.
        /// </summary>
        public static string FilterMenu_ThisMonth {
            get {
                return ResourceManager.GetString("FilterMenu_ThisMonth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Эта неделя.
        /// </summary>
        public static string FilterMenu_ThisWeek {
            get {
                return ResourceManager.GetString("FilterMenu_ThisWeek", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Этот год.
        /// </summary>
        public static string FilterMenu_ThisYear {
            get {
                return ResourceManager.GetString("FilterMenu_ThisYear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сегодня.
        /// </summary>
        public static string FilterMenu_Today {
            get {
                return ResourceManager.GetString("FilterMenu_Today", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вчера.
        /// </summary>
        public static string FilterMenu_Yesterday {
            get {
                return ResourceManager.GetString("FilterMenu_Yesterday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавьте выбранное изображение (или перетащите его) в активный референсный набор..
        /// </summary>
        public static string FindSimilar_AddSetTooltip {
            get {
                return ResourceManager.GetString("FindSimilar_AddSetTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все слоты уже заняты..
        /// </summary>
        public static string FindSimilar_AllSlotsOccupiedMessage {
            get {
                return ResourceManager.GetString("FindSimilar_AllSlotsOccupiedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нажмите и перетащите мышью круговую область что бы вырезать фрагмент изображения..
        /// </summary>
        public static string FindSimilar_CropSubtitle {
            get {
                return ResourceManager.GetString("FindSimilar_CropSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обрезать выбранное изображение.
        /// </summary>
        public static string FindSimilar_CropTitle {
            get {
                return ResourceManager.GetString("FindSimilar_CropTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обрезать изображение.
        /// </summary>
        public static string FindSimilar_CropTooltip {
            get {
                return ResourceManager.GetString("FindSimilar_CropTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ИСПОЛЬЗОВАТЬ ПОЛНОЕ ИЗОБРАЖЕНИЕ.
        /// </summary>
        public static string FindSimilar_CropUseFullImage {
            get {
                return ResourceManager.GetString("FindSimilar_CropUseFullImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый набор.
        /// </summary>
        public static string FindSimilar_DefaultSetDisplayName {
            get {
                return ResourceManager.GetString("FindSimilar_DefaultSetDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить набор референсов {0}?.
        /// </summary>
        public static string FindSimilar_DeleteSetConfirmMessage {
            get {
                return ResourceManager.GetString("FindSimilar_DeleteSetConfirmMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вывод.
        /// </summary>
        public static string FindSimilar_Display {
            get {
                return ResourceManager.GetString("FindSimilar_Display", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перетащите сюда изображения референсов 
        ///или нажмите здесь, что бы выбрать..
        /// </summary>
        public static string FindSimilar_DropLabel {
            get {
                return ResourceManager.GetString("FindSimilar_DropLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось добавить: .
        /// </summary>
        public static string FindSimilar_FailedToAddImage {
            get {
                return ResourceManager.GetString("FindSimilar_FailedToAddImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изображения.
        /// </summary>
        public static string FindSimilar_ImagesFilterName {
            get {
                return ResourceManager.GetString("FindSimilar_ImagesFilterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый набор.
        /// </summary>
        public static string FindSimilar_NewSetTitle {
            get {
                return ResourceManager.GetString("FindSimilar_NewSetTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка.
        /// </summary>
        public static string FindSimilar_Process {
            get {
                return ResourceManager.GetString("FindSimilar_Process", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Набор референсов.
        /// </summary>
        public static string FindSimilar_ReferenceSet {
            get {
                return ResourceManager.GetString("FindSimilar_ReferenceSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переименовать набор.
        /// </summary>
        public static string FindSimilar_RenameSetTitle {
            get {
                return ResourceManager.GetString("FindSimilar_RenameSetTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переименовать активный набор.
        /// </summary>
        public static string FindSimilar_RenameSetTooltip {
            get {
                return ResourceManager.GetString("FindSimilar_RenameSetTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя набора {0} зарезервировано..
        /// </summary>
        public static string FindSimilar_ReservedNameMessage {
            get {
                return ResourceManager.GetString("FindSimilar_ReservedNameMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск по набору «{0}»:.
        /// </summary>
        public static string FindSimilar_SearchBySetDisplayName {
            get {
                return ResourceManager.GetString("FindSimilar_SearchBySetDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите изображения.
        /// </summary>
        public static string FindSimilar_SelectImagesTitle {
            get {
                return ResourceManager.GetString("FindSimilar_SelectImagesTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Набор референсов {0} уже существует..
        /// </summary>
        public static string FindSimilar_SetAlreadyExistsMessage {
            get {
                return ResourceManager.GetString("FindSimilar_SetAlreadyExistsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Похож на цвет.
        /// </summary>
        public static string FindSimilar_SimilarColor {
            get {
                return ResourceManager.GetString("FindSimilar_SimilarColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Похоже: {0}% (слайдер).
        /// </summary>
        public static string FindSimilar_SimilarityPercent {
            get {
                return ResourceManager.GetString("FindSimilar_SimilarityPercent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Похожие объекты.
        /// </summary>
        public static string FindSimilar_SimilarObjects {
            get {
                return ResourceManager.GetString("FindSimilar_SimilarObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущий набор имеет {0} из {1} слотов.
        ///Свободно: {2}. Переключитесь на другой набор с записями или создайте новый для этих изображений из банка..
        /// </summary>
        public static string FindSimilar_SlotsOccupiedCreateNewMessage {
            get {
                return ResourceManager.GetString("FindSimilar_SlotsOccupiedCreateNewMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Найти похожие изображения из банка.
        /// </summary>
        public static string FindSimilar_Title {
            get {
                return ResourceManager.GetString("FindSimilar_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл не изображение. Для предпросмотра доступны: .JPG, .JPEG, .PNG, .BMP, .GIF, .TIFF. Текущий формат: {0}.
        ///Перетащите их сюда или нажмите, что бы ВЫБРАТЬ файл..
        /// </summary>
        public static string FindSimilar_UnsupportedImageFile {
            get {
                return ResourceManager.GetString("FindSimilar_UnsupportedImageFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось создать папку: .
        /// </summary>
        public static string FolderBrowser_FailedCreateFolderMessage {
            get {
                return ResourceManager.GetString("FolderBrowser_FailedCreateFolderMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Папка {0} не существует. Создать?.
        /// </summary>
        public static string FolderBrowser_FolderDoesNotExistCreateFormat {
            get {
                return ResourceManager.GetString("FolderBrowser_FolderDoesNotExistCreateFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите папку.
        /// </summary>
        public static string FolderBrowser_SelectFolderTitle {
            get {
                return ResourceManager.GetString("FolderBrowser_SelectFolderTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фильтруются ВСЕ расширения {0}. Клик = очистить слово.
        ///ЛКМ — список расширений. Слово пути идёт в фильтр имён файлов после точки; можно несколько строк (ИЛИ)..
        /// </summary>
        public static string FolderNodeFilter_FilterTooltip {
            get {
                return ResourceManager.GetString("FolderNodeFilter_FilterTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Слово фильтра материалов: {0} (ЛКМ — изменить, клик = очистить).
        /// </summary>
        public static string FolderNodeFilter_MaterialsFilterTooltip {
            get {
                return ResourceManager.GetString("FolderNodeFilter_MaterialsFilterTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на .3ds;.fbx;.max;.obj;.usdz;.dae;.gltf;.glb.
        /// </summary>
        public static string Forms_3DModelExtensions {
            get {
                return ResourceManager.GetString("Forms_3DModelExtensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Применить ко всем.
        /// </summary>
        public static string Forms_ApplyToAll {
            get {
                return ResourceManager.GetString("Forms_ApplyToAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категории.
        /// </summary>
        public static string Forms_Categories {
            get {
                return ResourceManager.GetString("Forms_Categories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата создания.
        /// </summary>
        public static string Forms_ColumnDateCreated {
            get {
                return ResourceManager.GetString("Forms_ColumnDateCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Описание.
        /// </summary>
        public static string Forms_ColumnDescription {
            get {
                return ResourceManager.GetString("Forms_ColumnDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Горячая клавиша.
        /// </summary>
        public static string Forms_ColumnHotkey {
            get {
                return ResourceManager.GetString("Forms_ColumnHotkey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер.
        /// </summary>
        public static string Forms_ColumnSize {
            get {
                return ResourceManager.GetString("Forms_ColumnSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключить.
        /// </summary>
        public static string Forms_Disable {
            get {
                return ResourceManager.GetString("Forms_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключить.
        /// </summary>
        public static string Forms_Exclude {
            get {
                return ResourceManager.GetString("Forms_Exclude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Горячие клавиши.
        /// </summary>
        public static string Forms_Hotkeys {
            get {
                return ResourceManager.GetString("Forms_Hotkeys", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включить.
        /// </summary>
        public static string Forms_Include {
            get {
                return ResourceManager.GetString("Forms_Include", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чаще всего использовали.
        /// </summary>
        public static string Forms_RecentlyUsed {
            get {
                return ResourceManager.GetString("Forms_RecentlyUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбросить.
        /// </summary>
        public static string Forms_ResetToDefault {
            get {
                return ResourceManager.GetString("Forms_ResetToDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановление базы данных.
        /// </summary>
        public static string Forms_RestoreDatabase {
            get {
                return ResourceManager.GetString("Forms_RestoreDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть локальный дистрибутив PrinoTixManager.exe и мастер запустится автоматически: перезапуск с защитой БД (останавливается защитный сервис SQL при включённой защите). После восстановления откроется окно ввода лицензии. Если обновление отклонено, выберите каталог или airgap-папку с пакетом..
        /// </summary>
        public static string Forms_RestoreRecoveryMode {
            get {
                return ResourceManager.GetString("Forms_RestoreRecoveryMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск может быть заблокирован — откройте окно снова, введите код из письма о восстановлении базы и OK. Скачивание из сети недоступно — используйте diagnostics --reset либо --manager-path и --airgap-zip..
        /// </summary>
        public static string Forms_RestoreRestartHint {
            get {
                return ResourceManager.GetString("Forms_RestoreRestartHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите код: .
        /// </summary>
        public static string Forms_RestoreSuccess {
            get {
                return ResourceManager.GetString("Forms_RestoreSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя набора.
        /// </summary>
        public static string Forms_SetName {
            get {
                return ResourceManager.GetString("Forms_SetName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Путь набора.
        /// </summary>
        public static string Forms_SetPath {
            get {
                return ResourceManager.GetString("Forms_SetPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Варианты сортировки.
        /// </summary>
        public static string Forms_SortConfigTitle {
            get {
                return ResourceManager.GetString("Forms_SortConfigTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вводите расширения по одному на строку.
        ///Примеры: .abc .amf (точки обязательны также как в поле задачи).
        ///Клик по полю выделяет текст; колесо мыши и Up/Down выбирают строки из русского списка расширений..
        /// </summary>
        public static string Forms_TypeExtensionPerLine {
            get {
                return ResourceManager.GetString("Forms_TypeExtensionPerLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Применить и закрыть.
        /// </summary>
        public static string FormSettings_ApplyAndClose {
            get {
                return ResourceManager.GetString("FormSettings_ApplyAndClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (устройство)  Manager:.
        /// </summary>
        public static string FormSettings_DeviceLabel {
            get {
                return ResourceManager.GetString("FormSettings_DeviceLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключить эти папки — напр. D:\Temp; C:\Projects\test\bad (в экспорте путей ставьте {0}). Учитываем папку целиком и всё внутри..
        /// </summary>
        public static string FormSettings_ExcludedDirsGroup {
            get {
                return ResourceManager.GetString("FormSettings_ExcludedDirsGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на То же самое при добавлении папок через перетаскивание.
        /// </summary>
        public static string FormSettings_ExcludedDirsHint {
            get {
                return ResourceManager.GetString("FormSettings_ExcludedDirsHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не давать системе/спящей режиму засыпать никогда при индексации/миниатюрах (сброс после выхода).
        /// </summary>
        public static string FormSettings_PreventSleep {
            get {
                return ResourceManager.GetString("FormSettings_PreventSleep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Какой формат использовать для дискового экспорта с «Всех путей» (у ассетов Windows есть лимит 260).
        ///Сохраняется в настройках и применяется при экспорте.
        ///ЛКМ — сохранить сейчас .ini; ПКМ — импорт из .ini..
        /// </summary>
        public static string FormSettings_PreventSleepTip {
            get {
                return ResourceManager.GetString("FormSettings_PreventSleepTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ниже обычного.
        /// </summary>
        public static string FormSettings_PriorityBelowNormal {
            get {
                return ResourceManager.GetString("FormSettings_PriorityBelowNormal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Процесс без изменений.
        /// </summary>
        public static string FormSettings_PriorityLabel {
            get {
                return ResourceManager.GetString("FormSettings_PriorityLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обычный.
        /// </summary>
        public static string FormSettings_PriorityNormal {
            get {
                return ResourceManager.GetString("FormSettings_PriorityNormal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Как и Менеджер — вместе с Windows (планировщик задач).
        /// </summary>
        public static string FormSettings_StartWithWindows {
            get {
                return ResourceManager.GetString("FormSettings_StartWithWindows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки  —  {0} байт позиции/размера; {1}.
        /// </summary>
        public static string FormSettings_TitleFormat {
            get {
                return ResourceManager.GetString("FormSettings_TitleFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Применить фотометрическое к выбранным источникам света.
        /// </summary>
        public static string IesPanel_ApplyToSelectedLights {
            get {
                return ResourceManager.GetString("IesPanel_ApplyToSelectedLights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Авто по рендереру.
        /// </summary>
        public static string IesPanel_AutoByRenderer {
            get {
                return ResourceManager.GetString("IesPanel_AutoByRenderer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Цветовая темпер.:.
        /// </summary>
        public static string IesPanel_ColorTemperature {
            get {
                return ResourceManager.GetString("IesPanel_ColorTemperature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на +Создать источник света.
        /// </summary>
        public static string IesPanel_CreateLight {
            get {
                return ResourceManager.GetString("IesPanel_CreateLight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стандартный фотометрический источник света.
        /// </summary>
        public static string IesPanel_StandardPhotometricLight {
            get {
                return ResourceManager.GetString("IesPanel_StandardPhotometricLight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Яркость:.
        /// </summary>
        public static string IesRender_Brightness {
            get {
                return ResourceManager.GetString("IesRender_Brightness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диаграмма.
        /// </summary>
        public static string IesRender_Diagramm {
            get {
                return ResourceManager.GetString("IesRender_Diagramm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расстояние:.
        /// </summary>
        public static string IesRender_Distance {
            get {
                return ResourceManager.GetString("IesRender_Distance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Активно.
        /// </summary>
        public static string IesRender_Explosive {
            get {
                return ResourceManager.GetString("IesRender_Explosive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Кельвин:.
        /// </summary>
        public static string IesRender_Kelvin {
            get {
                return ResourceManager.GetString("IesRender_Kelvin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Рендер.
        /// </summary>
        public static string IesRender_Render {
            get {
                return ResourceManager.GetString("IesRender_Render", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки рендера.
        /// </summary>
        public static string IesRender_RenderSettings {
            get {
                return ResourceManager.GetString("IesRender_RenderSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вращение X:.
        /// </summary>
        public static string IesRender_RotateX {
            get {
                return ResourceManager.GetString("IesRender_RotateX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вращение Y:.
        /// </summary>
        public static string IesRender_RotateY {
            get {
                return ResourceManager.GetString("IesRender_RotateY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Масштаб:.
        /// </summary>
        public static string IesRender_Zoom {
            get {
                return ResourceManager.GetString("IesRender_Zoom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По высоте.
        /// </summary>
        public static string ImageView_FitHeight {
            get {
                return ResourceManager.GetString("ImageView_FitHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По окну.
        /// </summary>
        public static string ImageView_FitToWindow {
            get {
                return ResourceManager.GetString("ImageView_FitToWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По ширине.
        /// </summary>
        public static string ImageView_FitWidth {
            get {
                return ResourceManager.GetString("ImageView_FitWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть в окне изображения.
        /// </summary>
        public static string ImageView_OpenInWindow {
            get {
                return ResourceManager.GetString("ImageView_OpenInWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1:1.
        /// </summary>
        public static string ImageView_RealSize {
            get {
                return ResourceManager.GetString("ImageView_RealSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Увеличить.
        /// </summary>
        public static string ImageView_ZoomIn {
            get {
                return ResourceManager.GetString("ImageView_ZoomIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уменьшить.
        /// </summary>
        public static string ImageView_ZoomOut {
            get {
                return ResourceManager.GetString("ImageView_ZoomOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Детали.
        /// </summary>
        public static string InitCommonControls_Details {
            get {
                return ResourceManager.GetString("InitCommonControls_Details", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип файла.
        /// </summary>
        public static string InitCommonControls_FileType {
            get {
                return ResourceManager.GetString("InitCommonControls_FileType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип материала.
        /// </summary>
        public static string InitCommonControls_MaterialType {
            get {
                return ResourceManager.GetString("InitCommonControls_MaterialType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Миниатюры.
        /// </summary>
        public static string InitCommonControls_Thumbnails {
            get {
                return ResourceManager.GetString("InitCommonControls_Thumbnails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Миниатюры (детальный вид).
        /// </summary>
        public static string InitCommonControls_ThumbnailsDetails {
            get {
                return ResourceManager.GetString("InitCommonControls_ThumbnailsDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Архив выглядит повреждённым — открыть его в Windows тоже не получилось..
        /// </summary>
        public static string InitControls_ArchiveDamaged {
            get {
                return ResourceManager.GetString("InitControls_ArchiveDamaged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось открыть архив в Windows.
        ///Попробовать внутренним просмотровщиком архивов?.
        /// </summary>
        public static string InitControls_ArchiveNotOpenedByWindows {
            get {
                return ResourceManager.GetString("InitControls_ArchiveNotOpenedByWindows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Результат поиска сохраняется в том порядке, как файлы просканированы сервером. 
        ///Выберите, когда сортировать: сразу во время сканирования (список перестраивается при каждом пакете — может выглядеть дольше и мигать) 
        ///или одним шагом только после окончания поиска (быстрее и плавнее при больших объёмах)..
        /// </summary>
        public static string InitControls_KeepResultsInDiscoveryOrderTooltip {
            get {
                return ResourceManager.GetString("InitControls_KeepResultsInDiscoveryOrderTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ничего не найдено.
        /// </summary>
        public static string InitControls_NothingFound {
            get {
                return ResourceManager.GetString("InitControls_NothingFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбросить условия.
        /// </summary>
        public static string InitControls_ResetFilters {
            get {
                return ResourceManager.GetString("InitControls_ResetFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Список сортируется сразу во время сканирования (видно по ходу пополнения; при мигании каждого пакете — выберите другой вариант).
        /// </summary>
        public static string InitControls_SortDuringSearchTooltip {
            get {
                return ResourceManager.GetString("InitControls_SortDuringSearchTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сначала только сохранять как приходит с сервера, затем один раз отсортировать после Завершения (рекомендуется для больших объёмов).
        /// </summary>
        public static string InitControls_SortOnlyWhenSearchCompletesTooltip {
            get {
                return ResourceManager.GetString("InitControls_SortOnlyWhenSearchCompletesTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Применить изменения.
        /// </summary>
        public static string InitExternalAssetManager_ApplyChanges {
            get {
                return ResourceManager.GetString("InitExternalAssetManager_ApplyChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Применить или сбросить изменения.
        /// </summary>
        public static string InitExternalAssetManager_ApplyOrDiscardCaption {
            get {
                return ResourceManager.GetString("InitExternalAssetManager_ApplyOrDiscardCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбросить изменения.
        /// </summary>
        public static string InitExternalAssetManager_DiscardChanges {
            get {
                return ResourceManager.GetString("InitExternalAssetManager_DiscardChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пути в панели изменены..
        /// </summary>
        public static string InitExternalAssetManager_PathsChangedQuestion {
            get {
                return ResourceManager.GetString("InitExternalAssetManager_PathsChangedQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вернуться к диалогу.
        /// </summary>
        public static string InitExternalAssetManager_ReturnToDialog {
            get {
                return ResourceManager.GetString("InitExternalAssetManager_ReturnToDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предпросмотр.
        /// </summary>
        public static string ItemPreview_Title {
            get {
                return ResourceManager.GetString("ItemPreview_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Провести по миниатюрам: Назначить как превью.
        /// </summary>
        public static string ItemPreview_UseAsPreview {
            get {
                return ResourceManager.GetString("ItemPreview_UseAsPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скопировать имя (имена).
        /// </summary>
        public static string LocationMenu_CopyNames {
            get {
                return ResourceManager.GetString("LocationMenu_CopyNames", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скопировать путь (пути).
        /// </summary>
        public static string LocationMenu_CopyPaths {
            get {
                return ResourceManager.GetString("LocationMenu_CopyPaths", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить "{0}" в избранное.
        /// </summary>
        public static string MainForm_AddFolderWithTypeFormat {
            get {
                return ResourceManager.GetString("MainForm_AddFolderWithTypeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Асет инспектор.
        /// </summary>
        public static string MainForm_AssetInspector {
            get {
                return ResourceManager.GetString("MainForm_AssetInspector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} И подсказка содержит {1}.
        /// </summary>
        public static string MainForm_CategoriesAndTooltip {
            get {
                return ResourceManager.GetString("MainForm_CategoriesAndTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} ИЛИ подсказка содержит {1}.
        /// </summary>
        public static string MainForm_CategoriesOrTooltip {
            get {
                return ResourceManager.GetString("MainForm_CategoriesOrTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя сцены (первая строка меню связей).
        /// </summary>
        public static string MainForm_ColumnSceneName {
            get {
                return ResourceManager.GetString("MainForm_ColumnSceneName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Непрерывно.
        /// </summary>
        public static string MainForm_Continuous {
            get {
                return ResourceManager.GetString("MainForm_Continuous", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата изменения.
        /// </summary>
        public static string MainForm_DateModified {
            get {
                return ResourceManager.GetString("MainForm_DateModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключен.
        /// </summary>
        public static string MainForm_Disabled {
            get {
                return ResourceManager.GetString("MainForm_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Импорт / экспорт настроек.
        /// </summary>
        public static string MainForm_ExportImportSettings {
            get {
                return ResourceManager.GetString("MainForm_ExportImportSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл.
        /// </summary>
        public static string MainForm_File {
            get {
                return ResourceManager.GetString("MainForm_File", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер файла.
        /// </summary>
        public static string MainForm_FileSize {
            get {
                return ResourceManager.GetString("MainForm_FileSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Только финал.
        /// </summary>
        public static string MainForm_FinalOnly {
            get {
                return ResourceManager.GetString("MainForm_FinalOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полная версия:.
        /// </summary>
        public static string MainForm_FullVersion {
            get {
                return ResourceManager.GetString("MainForm_FullVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Горячие клавиши.
        /// </summary>
        public static string MainForm_HotKeys {
            get {
                return ResourceManager.GetString("MainForm_HotKeys", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Лицензия.
        /// </summary>
        public static string MainForm_LicenseCaption {
            get {
                return ResourceManager.GetString("MainForm_LicenseCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл.
        /// </summary>
        public static string MainForm_MenuFile {
            get {
                return ResourceManager.GetString("MainForm_MenuFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Помощь.
        /// </summary>
        public static string MainForm_MenuHelp {
            get {
                return ResourceManager.GetString("MainForm_MenuHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переоткройте формы ассетов для применения.
        /// </summary>
        public static string MainForm_PleaseReopenFormat {
            get {
                return ResourceManager.GetString("MainForm_PleaseReopenFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Порядок:.
        /// </summary>
        public static string MainForm_SearchSortingLabel {
            get {
                return ResourceManager.GetString("MainForm_SearchSortingLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Что нового.
        /// </summary>
        public static string MainForm_WhatsNew {
            get {
                return ResourceManager.GetString("MainForm_WhatsNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ЛОВЛЯ НЕОБРАБОТАННОГО ИСКЛЮЧЕНИЯ.
        /// </summary>
        public static string MainFormBase_UnhandledExceptionCaption {
            get {
                return ResourceManager.GetString("MainFormBase_UnhandledExceptionCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить Dell Backup and Recovery (C:\Program Files (x86)\InstallShield Installation Information\{936F9BDD-9AA9-42BD-879E-96941108EB89}\setup.exe) с вашего ПК..
        /// </summary>
        public static string MainFormBase_UninstallDellBackupSolution {
            get {
                return ResourceManager.GetString("MainFormBase_UninstallDellBackupSolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Существует материал, подключённый к файлам в категории "{0}".
        ///Удалить только запись категории?.
        /// </summary>
        public static string MaterialCategoriesDragDrop_DeleteMaterialCaptionFormat {
            get {
                return ResourceManager.GetString("MaterialCategoriesDragDrop_DeleteMaterialCaptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Существует материал, подключённый к файлам в категории "{0}".
        ///Удалить только запись категории?.
        /// </summary>
        public static string MaterialCategoriesDragDrop_DeleteMaterialQuestionFormat {
            get {
                return ResourceManager.GetString("MaterialCategoriesDragDrop_DeleteMaterialQuestionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В категории {2} существуют материалы, подключённые к {0} из {1} файлов.
        ///Удалить только записи категорий?.
        /// </summary>
        public static string MaterialCategoriesDragDrop_DeleteMaterialsQuestionFormat {
            get {
                return ResourceManager.GetString("MaterialCategoriesDragDrop_DeleteMaterialsQuestionFormat", resourceCulture);
            }
        }
    }
}
