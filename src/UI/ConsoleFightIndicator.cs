/*
 * Declares an empty class with no members or behavior.
 */
namespace UI
{
    
  public class ConsoleFightIndicator
  {
  }
}
