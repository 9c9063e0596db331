/*
 * Declares a class in the GamePlay namespace that has no members.
 */
namespace GamePlay
{
    public class StasisFieldsController
    {
    }
}
