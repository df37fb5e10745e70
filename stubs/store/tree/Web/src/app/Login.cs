/// <summary>
/// Empty sample file in the server tree's $/Web/src/app folder, which the get tests expect to be
/// copied.
/// </summary>
public class Login
{
}
