/*
 * Validation message severity; Error is first, so it is the default.
 */
namespace Nonlinear.Atlanta.Controls.ValidationPanel
{
    public enum Severity
    {
        Error,
        Warning,
        Information
    }
}
