/// <summary>
/// What ServerManager hands back for one request: isSuccess, the server's message on failure and
/// the whole answer as json on success.
/// </summary>
public class ServerResponse
{
    public bool isSuccess;
    public string message;
    public JSONWrapper json;
}
