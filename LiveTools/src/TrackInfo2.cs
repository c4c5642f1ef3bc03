/*
 * Holds a track's five text fields, each empty by default, and builds one from an announcement
 * string. Parse takes the text after a marker, splits it on commas and assigns the trimmed parts
 * to title, artist, album, genre and link by position.
 */
using System;

internal sealed class TrackInfo2
{
	private string title = string.Empty;

	private string artist = string.Empty;

	private string album = string.Empty;

	private string genre = string.Empty;

	private string url = string.Empty;

	public TrackInfo2()
	{
	}

	internal string GetTitle()
	{
		return title;
	}

	internal void SetTitle(string value)
	{
		title = value;
	}

	internal string GetArtist()
	{
		return artist;
	}

	internal void SetArtist(string value)
	{
		artist = value;
	}

	internal string GetAlbum()
	{
		return album;
	}

	internal void SetAlbum(string value)
	{
		album = value;
	}

	internal string GetGenre()
	{
		return genre;
	}

	internal void SetGenre(string value)
	{
		genre = value;
	}

	internal string GetUrl()
	{
		return url;
	}

	internal void SetUrl(string value)
	{
		url = value;
	}

	/// <summary>
	/// Returns null for null or empty input or when a marker is missing; parts after the fifth are
	/// ignored and absent ones stay empty, so "A, B" gives title "A" and artist "B".
	/// </summary>
	internal static TrackInfo2 Parse(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return null;
		}
		// The first marker may appear anywhere, even at the start, but the second must not begin
		// at index 0.
		if (value.IndexOf(StringResources.Decode(445141713)) >= 0 && value.IndexOf(StringResources.Decode(445141564)) > 0)
		{
			TrackInfo2 info = new TrackInfo2();
			// Reading starts seven characters past where the second marker begins.
			string text = value.Substring(value.IndexOf(StringResources.Decode(445141564)) + 7);
			string[] parts = text.Split(',');
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				if (i == 0)
				{
					info.SetTitle(part);
				}
				else if (i == 1)
				{
					info.SetArtist(part);
				}
				else if (i == 2)
				{
					info.SetAlbum(part);
				}
				else if (i == 3)
				{
					info.SetGenre(part);
				}
				else if (i == 4)
				{
					info.SetUrl(part);
				}
			}
			return info;
		}
		return null;
	}
}
