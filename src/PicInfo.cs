/// <summary>
/// The picture handed to MenuController.PicCallback; nothing reads a member of it.
/// </summary>
public class PicInfo
{
}
