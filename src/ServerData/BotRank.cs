/*
 * Lists bot ranks from None (0x0) to elite (0x4).
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ServerData
{
	public enum BotRank
	{
		None = 0x0,
		common = 0x1,
		miniBoss = 0x2,
		boss = 0x3,
		elite = 0x4
	}
}
