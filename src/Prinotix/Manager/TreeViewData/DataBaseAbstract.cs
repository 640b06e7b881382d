namespace Prinotix.Manager.TreeViewData { public abstract class DataBaseAbstract { } }
