/// <summary>
/// Condition checks if a mission started for a given amount of seconds.
/// The condition is important for some missions, because a player might
/// lose his or her main building or all his or her units in the first moments 
/// of the game.
/// </summary>
public class ConTime : Condition
{
	/// <summary>
	/// Game time in seconds (Time.time) from which the played time is counted.
	/// </summary>
	float timeStart = 0;
	float timePlayed;

	public ConTime(float timePlayed)
		: base()
	{
        nameLocKey = "MCon-TimePlayed";
		this.timePlayed = timePlayed;
		// This overload starts counting at the moment the condition is constructed.
		timeStart = UnityEngine.Time.time;
	}

	/// <summary>
	/// Lets the caller pass a shared start time instead of the construction time.
	/// </summary>
	public ConTime(float timePlayed, float timeStart)
		: base()
    {
        nameLocKey = "MCon-TimePlayed";

        this.timePlayed = timePlayed;
        this.timeStart = timeStart;
    }

	public float TimeSinceStart
	{
		get
		{
            return UnityEngine.Time.time - timeStart;
		}
	}

	public override bool Check(AFPlayer player)
	{
		// With a start of 10 and timePlayed 300, this is true from Time.time 310 onward.
		return TimeSinceStart >= timePlayed;
	}

	public override int[] Status(AFPlayer player)
	{
		return new int[]{Check(player) ? 1 : 0};
	}

	public override string StatusString(AFPlayer player)
	{
		if (Check(player)) return nameLocKey + "|" + (0).ToString();

		// Remaining seconds; 3725.4 renders as "1:2:5", because minutes and seconds are not
		// zero-padded.
		float timeToWait = timePlayed - TimeSinceStart;	//sec

		// Under a minute only whole seconds are shown, so 42.9 becomes "42".
		if (timeToWait < 60.0f)
		{
            return nameLocKey + "|" + UnityEngine.Mathf.Floor(timeToWait).ToString();
		}
		else if (timeToWait < 60.0f * 60.0f)
		{
            float min = UnityEngine.Mathf.Floor(timeToWait / 60.0f);
            return nameLocKey + "|" + min.ToString() + ":" +
                UnityEngine.Mathf.Floor(timeToWait - min * 60.0f).ToString();
		}
		else
		{
            float h = UnityEngine.Mathf.Floor(timeToWait / 3600.0f);
            timeToWait -= h * 3600.0f;
            float min = UnityEngine.Mathf.Floor(timeToWait / 60.0f);
            return nameLocKey + "|" + h.ToString() + ":" +
                min.ToString() + ":" +
                UnityEngine.Mathf.Floor(timeToWait - min * 60.0f).ToString();
		}
	}
}
