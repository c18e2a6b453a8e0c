/// <summary>
/// Int-backed authentication steps; zero, the default enum value, is Unknown.
/// </summary>
public enum AuthStep : int
{
	Unknown = 0,
	Begin = 1,
	Continue = 2,
	SignIn = 3,
	ProjectLink = 4,
}
