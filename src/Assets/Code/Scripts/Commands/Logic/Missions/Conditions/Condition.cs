/// <summary>
/// Base class of all conditions used to win or lose a mission.
/// </summary>
public class Condition
{
    /// <summary>
    /// Locale string key for the naming of the condition.
    /// </summary>
    protected string nameLocKey = "[TBD]";

	public Condition()
	{

	}

    /// <summary>
    /// Return the locale dictionary key to generate
    /// a sentence about the condition, e.g.
    /// MSpch|Set1|mission25.mission0.win0
    /// </summary>
    public string NameLocKey
    {
        get
        {
            return nameLocKey;
        }
    }

	/// <summary>
	/// Checks if mission was won
	/// </summary>
	/// <returns></returns>
	virtual public bool Check(AFPlayer player)
	{
		// Any non-null player passes; subclasses replace this rule entirely.
		if (player == null) return false;

		return true;
	}

	public virtual int[] Status(AFPlayer player)
	{
		return new int[0];
	}

	/// <summary>
	/// Appends each status value after a '|', so key plus {3, 5} gives "key|3|5". An empty status
	/// array yields the key alone.
	/// </summary>
	public virtual string StatusString(AFPlayer player)
	{
		string result = nameLocKey;
		int[] ints = Status(player);
		for (int i = 0; i < ints.Length; i++)
		{
			result += "|" + ints[i].ToString();
		}
		return result;
	}
}
