/*
 * Animator states mixing explicit and implicit codes: Received is 3, VisitedWithoutDiscount is 6,
 * UnvisitedWithCompletedDiscount is 7 and LearningInProgress is 8.
 */
namespace UI.Screens.TechnologiesList
{
    public enum TechnologyInListAnimatorState
    {
        New,
        Announced = 4,
        Blocked = 2,
        Received,
        VisitedWithCompletedDiscount = 1,
        VisitedWithDisount = 5,
        VisitedWithoutDiscount,
        UnvisitedWithCompletedDiscount,
        LearningInProgress
    }
}
