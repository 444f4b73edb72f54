// Stand-in for the Ookii.Dialogs namespace (DrainPlan runs without Unity): src imports it and uses no type,
// so one type only has to make the namespace exist.
namespace Ookii.Dialogs
{
    internal static class Placeholder
    {
    }
}
