/// <summary>
/// Something that writes itself out as a JSON text.
/// </summary>
public interface IJSONEncodable
{
    string ConvertToJSON();
}
