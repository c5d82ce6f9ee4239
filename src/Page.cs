/// <summary>
/// The menu page shown: Home (the start menu), After (the end of a round) or Null (a round or a
/// transition, when the menu buttons are ignored).
/// </summary>
public enum Page
{
    Home,
    After,
    Null
}
