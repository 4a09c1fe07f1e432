/// <summary>
/// Names the two HTTP request methods, GET and POST.
/// </summary>
public enum HttpRequestType
{
	GET,
	POST,
}
