/*
 * Subclasses WPF Binding without adding members, so it behaves as Binding.
 */
using System.Windows.Data;

namespace SystemUtilities.Tools
{
    public class Translate : Binding
    {
    }
}
