// Stands in for WinFormAnimation.KnownAnimationFunctions of the WinFormAnimation library, which
// names the easing curve the CircularProgressBar control animates its value with.

namespace WinFormAnimation
{
    public enum KnownAnimationFunctions
    {
        BackEaseInOut
    }
}
