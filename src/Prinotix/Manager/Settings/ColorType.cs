/*
 * Lists two color targets, TreeNodes and ColorLabel, numbered 0 and 1 by their order.
 */
using Prinotix.Manager.Localization;

namespace Prinotix.Manager.Settings;

public enum ColorType
{
    TreeNodes,
    ColorLabel
}
