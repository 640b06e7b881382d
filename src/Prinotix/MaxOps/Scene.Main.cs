using System;
using Prinotix.MaxBindings;

namespace Prinotix.MaxOps
{
    public static partial class Scene
    {
        /// <summary>A scene file was opened in the host (its file-post-open notification).</summary>
        public static event EventHandler FilePostOpen
        {
            add => MaxNotifications.Instance.FilePostOpen += value;
            remove => MaxNotifications.Instance.FilePostOpen -= value;
        }
    }
}
