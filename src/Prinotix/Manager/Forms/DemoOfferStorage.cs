/*
 * Keeps per-user demo prompt bookkeeping in a single registry key under the current user's hive: a
 * count of locked-asset clicks, plus the first and last prompt times stored as round-trip strings.
 * Each method opens the key on its own, so no state is kept between calls. Failures are logged as
 * warnings and become neutral results (0, nothing written, or null) instead of exceptions. Writers
 * create the key on first use, while the reader opens it read-only and treats a missing key as no
 * prompt yet.
 */
using System;
using System.Globalization;
using Prinotix.Proxy;
using Microsoft.Win32;

namespace Prinotix.Manager.Forms {
    internal static class DemoOfferStorage {
        // Per-user settings are intentionally scoped under the user's own HKCU hive so multiple
        // Windows accounts on the same machine track their demo exposure independently.
        private const string KEY_PATH = @"Software\Prinotix\ProjectManager\DemoPrompt";
        private const string FIRST_PROMPT_UTC = "FirstPromptUtc";
        private const string LAST_PROMPT_UTC = "LastPromptUtc";
        private const string LOCKED_CLICKS = "LockedClicks";

        /// <summary>
        /// Bumps and persists the lifetime counter of user attempts to open a locked (demo-only)
        /// asset. Returns the new value, or 0 when the persist operation failed.
        /// </summary>
        public static int IncrementLockedClicks() {
            try {
                using(RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_PATH)) {
                    if(key == null) return 0;

                    // A stored value that is not a positive int restarts the count, so stored 5
                    // gives 6 and stored -3 gives 1. At int.MaxValue the count stays there instead
                    // of wrapping, so a successful call returns at least 1.
                    int current = 0;
                    object raw = key.GetValue(LOCKED_CLICKS);
                    if(raw is int i && i > 0) current = i;
                    if(current < int.MaxValue) current++;

                    key.SetValue(LOCKED_CLICKS, current, RegistryValueKind.DWord);
                    return current;
                }
            }
            catch(Exception ex) {
                Logging.Instance.Warn("[DemoOffer] IncrementLockedClicks: " + ex.Message);
                return 0;
            }
        }

        public static void RegisterPromptShown(DateTime utcNow) {
            try {
                using(RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_PATH)) {
                    if(key == null) return;
                    // Converts to UTC before formatting with "o", so the stored string carries a
                    // UTC marker that the reader's RoundtripKind parse can keep.
                    string serialized = utcNow.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
                    // The first timestamp is written only while it is absent or blank, so later
                    // calls move only LastPromptUtc.
                    if(string.IsNullOrWhiteSpace(key.GetValue(FIRST_PROMPT_UTC) as string)) {
                        key.SetValue(FIRST_PROMPT_UTC, serialized, RegistryValueKind.String);
                    }
                    key.SetValue(LAST_PROMPT_UTC, serialized, RegistryValueKind.String);
                }
            }
            catch(Exception ex) {
                Logging.Instance.Warn("[DemoOffer] RegisterPromptShown: " + ex.Message);
            }
        }

        public static DateTime? ReadLastPromptUtc() {
            try {
                using(RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH, false)) {
                    // A missing key or value gives null here, TryParse fails on it, and the method
                    // returns null.
                    if(DateTime.TryParse(key?.GetValue(LAST_PROMPT_UTC) as string,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.RoundtripKind,
                            out DateTime value)) {
                        // Strings parsed with an offset come back as local time, so this
                        // normalises every result to UTC.
                        return value.ToUniversalTime();
                    }
                }
            }
            catch(Exception ex) {
                Logging.Instance.Warn("[DemoOffer] ReadLastPromptUtc: " + ex.Message);
            }
            return null;
        }
    }
}
