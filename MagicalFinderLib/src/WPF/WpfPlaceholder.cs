/*
 * Holds an empty public class in the WPF namespace, with no members.
 */
namespace MagicalFinderLib.WPF
{
    public class WpfPlaceholder
    {
    }
}
