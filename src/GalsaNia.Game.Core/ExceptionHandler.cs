using System;
using System.Collections.Generic;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core
{
    /// <summary>
    /// Decides what happens when a saved logic state names a statechart state that no longer exists.
    /// A registered dialog lets the user choose; without one the unknown state is skipped.
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// How to continue after an unknown state id. Only Skip changes the passed lists; Restart
        /// and ThrowException leave them untouched.
        /// </summary>
        public enum StateUnknownExceptionHandling
        {
            Skip,
            Restart,
            ThrowException
        }

        public static IStateUnknownExceptionHandlingDialog StateUnknownExceptionHandlingDialog { get; set; }

        /// <summary>
        /// Returns the handling. For Skip, the unknown state id is replaced by the state selected in the dialog
        /// (or removed) in the active state ids and the histories, so that the start can be retried.
        /// </summary>
        public static StateUnknownExceptionHandling QueryStateUnknownExceptionHandling(StateUnknownException exception,
            List<string> activeStateIds, Dictionary<string, List<string>> histories)
        {
            // Without a dialog the result is Skip with no replacement, so the unknown id is simply
            // removed.
            StateUnknownExceptionHandling handling = StateUnknownExceptionHandling.Skip;
            string replacement = null;

            IStateUnknownExceptionHandlingDialog dialog = StateUnknownExceptionHandlingDialog;
            if (dialog != null)
            {
                dialog.ShowHandlingDialog();
                handling = dialog.Handling;
                replacement = dialog.SelectedStateId;
            }

            GameCoreLogger.Log("Unknown state '" + exception.StateId + "' in logic '" + exception.InstanceId + "': " + handling);

            if (handling == StateUnknownExceptionHandling.Skip)
            {
                ReplaceStateId(activeStateIds, exception.StateId, replacement);
                foreach (List<string> targets in histories.Values)
                {
                    ReplaceStateId(targets, exception.StateId, replacement);
                }
            }
            return handling;
        }

        private static void ReplaceStateId(List<string> stateIds, string unknownId, string replacement)
        {
            int index;
            // Each pass removes or overwrites one occurrence, so the loop ends. A replacement
            // equal to the unknown id counts as already present, so it is removed as well.
            while ((index = stateIds.IndexOf(unknownId)) >= 0)
            {
                // A replacement that is already listed is not written a second time, so the ids
                // stay free of duplicates.
                if (string.IsNullOrEmpty(replacement) || stateIds.Contains(replacement))
                    stateIds.RemoveAt(index);
                else
                    stateIds[index] = replacement;
            }
        }
    }
}
