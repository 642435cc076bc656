namespace IxleLia.Services
{
	/// <summary>
	/// Values round-trip through strings; Deserialize must be given the same T that was serialized.
	/// </summary>
	public interface ISerializer
	{
		string Serialize<T>(T value);
		T Deserialize<T>(string serializedValue);
	}
}
