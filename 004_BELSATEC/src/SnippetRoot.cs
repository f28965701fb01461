/*
 * Declares SnippetRoot, a Panel subclass that adds no members of its own.
 */
namespace BELSATEC
{
    using System.Windows;
    using System.Windows.Controls;

    public class SnippetRoot : Panel
    {
    }
}
