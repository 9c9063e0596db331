/*
 * A target with a goal value that builds progress and goal text from storage data.
 */
namespace ServerData
{
    public interface ITarget
    {       
        int TargetValue { get; }

        string GetDescription(Storage storage, Target.StatisticE targetType, int currentValue);

        string GetGoalDescription(Storage storage, Target.StatisticE targetType);
    }
}
