/*
 * Timer record that Newtonsoft.Json writes under camelCase keys and SQLite stores with indexes on
 * Id and ObjId. All three times pass through UtcDateTimeConverter. Deleted, SyncStatus and
 * Overview carry JsonIgnore, so they stay local and are never sent or read as JSON.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace ObdaNo;

public class TimerModel: BaseModel
{
	[JsonProperty("id")]
	[Indexed]
	public string Id { get; set; }

	[JsonProperty("userId")]
	public string UserId { get; set; }
	
	[JsonProperty("icon")]
	public string Icon { get; set; }
	
	[JsonProperty("color")]
	public string Color { get; set; }
	
	[JsonProperty("name")]
	public string Name { get; set; }
	
	[JsonProperty("objId")]
	[Indexed]
	public string ObjId { get; set; }
	
	[JsonProperty("objType")]
	public string ObjType { get; set; }
	
	[JsonProperty("pomodoroTime")]
	public int PomodoroTime { get; set; }
	
	[JsonProperty("status")]
	public int Status { get; set; }
	
	[JsonProperty("sortOrder")]
	public long SortOrder { get; set; }
	
	[JsonIgnore]
	public bool Deleted { get; set; }
	
	[JsonProperty("createdTime")]
	[JsonConverter(typeof(UtcDateTimeConverter))]
	public DateTime CreatedTime { get; set; }
	
	[JsonProperty("modifiedTime")]
	[JsonConverter(typeof(UtcDateTimeConverter))]
	public DateTime ModifiedTime { get; set; }
	
	/// <summary>
	/// Nullable, unlike CreatedTime and ModifiedTime, so it can be absent.
	/// </summary>
	[JsonProperty("archivedTime")]
	[JsonConverter(typeof(UtcDateTimeConverter))]
	public DateTime? ArchivedTime { get; set; }
	
	[JsonIgnore]
	public int SyncStatus { get; set; }
	
	[JsonProperty("etag")]
	public string Etag { get; set; }

	[JsonIgnore]
	public string Overview { get; set; }
	
	/// <summary>
	/// Keeps "pomodoro" both when the object is built in code and when incoming JSON has no type
	/// field.
	/// </summary>
	[JsonProperty("type")]
	public string Type { get; set; } = "pomodoro";
}
