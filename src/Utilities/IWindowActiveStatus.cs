/*
 * Declares one parameterless method, IsWindowActive, which implementers answer with a bool.
 */
namespace QuadaRo.Presentation.CustomControls.Utilities
{
    public interface IWindowActiveStatus
    {
        bool IsWindowActive();
    }
}
