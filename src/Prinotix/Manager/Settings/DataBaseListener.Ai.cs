using System;
using System.Threading;
using Prinotix.Proxy;

namespace Prinotix.Manager.Settings
{
    public sealed partial class DataBaseListener
    {
        /// <summary>How often the catalogue is asked whether the AI indexer has classified more files.</summary>
        private static readonly TimeSpan AiCheckInterval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Raises <see cref="AiCategoriesChanged"/> (on the listener's thread) when the AI indexer has linked more
        /// files to categories since the last look: the newest AI link is the marker. The first look only takes
        /// the marker.
        /// </summary>
        private void CheckAiCategories()
        {
            if (AiCategoriesChanged == null || DateTime.UtcNow < _nextAiCheckUtc
                || Interlocked.CompareExchange(ref _aiUpdatePending, 1, 0) != 0)
            {
                return;
            }

            try
            {
                _nextAiCheckUtc = DateTime.UtcNow + AiCheckInterval;
                _aiService ??= _properties.DataBase.GetDbService();
                var latest = _aiService.GetLatestAiFileId();
                var changed = _lastAiFileId >= 0 && latest != _lastAiFileId;
                _lastAiFileId = latest;
                if (!changed || _isDisposed)
                {
                    return;
                }

                var args = new AiCategoriesChangedEventArgs();
                if (_asyncOperation != null)
                {
                    _asyncOperation.Post(state => AiCategoriesChanged?.Invoke(this, (AiCategoriesChangedEventArgs)state), args);
                }
                else
                {
                    AiCategoriesChanged?.Invoke(this, args);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "DataBaseListener: AI categories check failed");
            }
            finally
            {
                Interlocked.Exchange(ref _aiUpdatePending, 0);
            }
        }
    }
}
