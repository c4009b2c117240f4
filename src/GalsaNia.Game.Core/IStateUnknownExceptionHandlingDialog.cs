/*
 * Describes a dialog that exposes a handling choice for unknown states and a selected state id.
 */
using System;

namespace GalsaNia.Game.Core
{
    public interface IStateUnknownExceptionHandlingDialog
    {
        void ShowHandlingDialog();

        ExceptionHandler.StateUnknownExceptionHandling Handling { get; set; }

        String SelectedStateId { get; set; }
    }
}
