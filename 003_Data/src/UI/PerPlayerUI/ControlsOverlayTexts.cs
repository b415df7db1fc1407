/*
 * Lowercase label strings for the per-player controls overlay, grouped as common texts and alerts.
 * HoldDelete and Delete are separate entries, so a hold-to-delete prompt shows its own text. Each
 * is const and compiled into its callers.
 */
using JetBrains.Annotations;

namespace UI.PerPlayerUI
{
    public static class ControlsOverlayTexts
    {
        // Common texts
        public const string StartNewGame = "start new game";
        public const string ResetDefaults = "reset defaults";

        // Alerts
        public const string Navigate = "navigate";
        public const string Select = "select";
        public const string Back = "back";
        public const string Ready = "ready";

        public const string HoldDelete = "(hold) delete";
        public const string Delete = "delete";
        public const string Discard = "discard";
        public const string PairControllers = "pair controllers";
    }
    
}
