/*
 * Declares an empty public class with no members or behavior.
 */
namespace CyreNex.Shared;

public class Class1
{
}
