/*
 * Data holders for chat settings: channel name lists, a position and per-channel configs with an
 * id, mute flag and sound type. A ChannelConfig counts as empty when its Id is null or empty,
 * which is how Empty values are recognised.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChatGeneralSettings
{
	public List<string> DirrectMessageChannels = new List<string>();
    public List<KeyValuePair<string, bool>> PrivateChannels = new List<KeyValuePair<string, bool>>();
    public Vector3 localPosition;
	public ChannelConfig RoomConfig;
}

public struct ChannelConfig
{
	public string Id;
	public bool IsMuted;
	public ZoneSoundType SoundType;

	public bool IsEmpty
	{
		get
		{
			return string.IsNullOrEmpty(Id);
		}
	}

	public static ChannelConfig Empty
    {
        get
		{
			// Only Id is set to null, so IsEmpty is true; IsMuted and SoundType keep their default
			// values.
			return new ChannelConfig
			{
				Id = null,
			};
		}
	}

	public override string ToString ()
	{
		return $"ID: {Id}, IsMuted: {IsMuted}, SoundType: {SoundType.ToString()}";
	}
}

public struct ProximityChannelData
{        
    public string Id;
    public bool IsMuted;
    public Transform mainTransform;
}

public struct GroupChannelJoinData
{
	public bool IsModerator;
	public bool IsMuted;
	public string ChannelName;
}
