namespace Prinotix.Manager.Finder { public abstract class SearchBase<T> { } }
