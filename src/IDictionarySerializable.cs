using System.Collections.Generic;

/// <summary>A level component whose state is read from and written to the level's JSON under its data key.</summary>
public interface IDictionarySerializable
{
	Dictionary<string, object> GetData();
	void SetData(Dictionary<string, object> data);
	string GetDataKey();
}
