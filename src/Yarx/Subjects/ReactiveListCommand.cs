/*
 * List change flags; NewElements is 1 | 2 | 4 = 7, covering a new list, an add and a range add.
 */
namespace Yarx.Subjects
{
    [System.FlagsAttribute()]
    public enum ReactiveListCommand
    {
        NewList = 1,
        Add = 2,
        AddRange = 4,
        Remove = 8,
        Clear = 16,
        NewElements = NewList | Add | AddRange,
    }
}
