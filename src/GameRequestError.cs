/// <summary>
/// The outcome of a game server request. Success is the default value, since a request's error
/// code is never set when it succeeds; None, OK and ResponseOk are other names for it.
/// </summary>
public enum GameRequestError
{
	NoError = 0,
	None = NoError,
	OK = NoError,
	ResponseOk = NoError,
	NotLoggedInError,
	HttpError,
	HttpErrorBusinessLogic,
	TimeoutError,
	MilenorError,
}
