/*
 * Holds what the splash screen shows for one game: title, picture and game type, plus a
 * description, mine resource or complexity depending on which constructor built it.
 */
namespace UI.Screens.SplashScreen {
		public class SplashScreenInfo {
				public SplashScreenInfo(string title, string description, string picture, LocalGameType pveType) {
						Title = title;
						Description = description;
						Picture = picture;
						PveType = pveType;
				}

				/// <summary>
				/// Each constructor sets only its own arguments. Here, and in the mine and
				/// complexity forms, Description stays null. Complexity stays 0 and MineResource
				/// null unless their own constructors are used.
				/// </summary>
				public SplashScreenInfo(string title, string picture, LocalGameType type) {
						Title = title;
						Picture = picture;
						PveType = type;
				}

				public SplashScreenInfo(string title, string picture, LocalGameType pveType, string mineResource) {
						Title = title;
						Picture = picture;
						PveType = pveType;
						MineResource = mineResource;
				}

				public SplashScreenInfo(string title, string picture, LocalGameType pveType, int complexity) {
						Title = title;
						Picture = picture;
						PveType = pveType;
						Complexity = complexity;
				}

				public string Title { get; private set; }
				public string Description { get; private set; }
				public string Picture { get; private set; }
				public string MainPlanImage { get; private set; }
				public ServerData.MineFights.Coords MainPlanImageCoords { get; private set; }
				public float MainPlanScale { get; private set; }

				public float MainPlanImageHue { get; set; }
				public float MainPlanImageSaturation { get; set; }

				public LocalGameType PveType { get; set; }
				public int Complexity { get; set; }

				public string MineResource { get; set; }
		}
}
