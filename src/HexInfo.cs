/// <summary>
/// Plain serializable record of one hex's id and grid coordinates.
/// </summary>
public class HexInfo
{
	public int Id;
	public int X;
	public int Y;

	public HexInfo(int id, int x, int y)
	{
		Id = id;
		X = x;
		Y = y;
	}
}
