namespace Prinotix.Classes.Extensions
{
    public static partial class ObjectExtensions
    {
        /// <summary>The object as <typeparamref name="T"/>, when it is one.</summary>
        public static bool TryAs<T>(this object value, out T result)
        {
            if (value is T typed)
            {
                result = typed;
                return true;
            }
            result = default;
            return false;
        }
    }
}
