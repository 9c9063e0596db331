/*
 * Carries two floats for a chosen ability, Duration and then StartDelay, each written as a 4-byte
 * single.
 */
namespace Network
{
	public class ChosenAbilityData : BaseData
	{
		public override string EventName {
			get {
				return "Connector.chosenAbility";
			}
		}

		public float Duration { get; private set; }
		public float StartDelay { get; private set; }

		public const short MsgType = 1090;

		public static ChosenAbilityData Create(float duration, float startDelay)
		{
			var data = DataFactory.Create<ChosenAbilityData>();
			data.Duration = duration;
			data.StartDelay = startDelay;
			return data;
		}

		/// <summary>
		/// Reads in the same order Serialize writes. Swapping the two reads would exchange duration
		/// and delay without raising any error.
		/// </summary>
		public override void Deserialize (UnityEngine.Networking.NetworkReader reader)
		{
			Duration = reader.ReadSingle();
			StartDelay = reader.ReadSingle();
		}

		public override void Serialize (UnityEngine.Networking.NetworkWriter writer)
		{
			writer.Write(Duration);
			writer.Write(StartDelay);
		}
	}
}
