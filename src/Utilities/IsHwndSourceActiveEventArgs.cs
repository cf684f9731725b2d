/*
 * Carries a single public, writable IsActive flag as event data.
 */
using System;

namespace QuadaRo.Presentation.CustomControls.Utilities
{
    public class IsHwndSourceActiveEventArgs : EventArgs
    {
        public bool IsActive;
    }
}
