/*
 * Globe point controller for terror points that shows only points whose status is New, using the
 * given provider, globe controller and reactive list.
 */
using ServerSide.UserInfoComponents;
namespace UI.Screens.BaseMission
{
	public class TerrorGlobePoints : GlobePointController<TerrorInfo.TerrorPoint>
	{
		public TerrorGlobePoints(IGlobePointProvider<TerrorInfo.TerrorPoint> terrorPoints,
		                         GlobeUIController pointController,
		                         Yarx.Subjects.ReactiveList<TerrorInfo.TerrorPoint> points)
			: base(terrorPoints, pointController, points)
		{
			// Initialize is called from the constructor, once the base has been given the
			// provider, controller and list.
			Initialize();
		}

		protected override bool CanShowPoint(TerrorInfo.TerrorPoint point)
		{
			return point.Status.CurrentValue == TerrorInfo.TerrorPoint.StatusE.New;
		}
	}
}
