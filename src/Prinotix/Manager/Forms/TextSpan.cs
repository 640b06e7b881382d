namespace Prinotix.Manager.Forms
{
    /// <summary>A run of characters in a name: where it starts and how long it is.</summary>
    public struct TextSpan
    {
        public TextSpan(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public int Start { get; }

        public int Length { get; }

        public int End => Start + Length;
    }
}
