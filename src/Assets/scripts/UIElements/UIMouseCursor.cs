/*
 * Keeps one static instance that maps each Mode to a cursor texture and hotspot. All callers use
 * the static Set and Get through that instance. The first instance to run Start claims it. Later
 * instances keep the first one but still call Set, which acts on it. Before any Start, Set returns
 * without change and Get reports standart.
 */
using UnityEngine;

public class UIMouseCursor : MonoBehaviour
{
    public enum Mode
    {
        hide,               // Kein Cursor
        standart,           //  Standard, also keine Auswahl
        selectUnit,         // Auswählen einer eigenen Unit
        selectAsteroid,     // Auswählen einen Asteroiden
        selectUnitAsteroid, // Auswählen einer eigenen Einheit oder Asteroid
        selectUnitAsteroidEUnit,         // Auswählen einer eigenen Einheit, Asteroid oder Enemyeinheit
        selectUnitAsteroidPatrole,      // Auswählen einer eigenen Einheit, Asteroid oder Patrolpoint
        selectEnemyUnit,    // Auswählen einer Enemyeinheit
        drag,                // Schieben vom Texteditor
        rotate,             // Zum drehen von Meshes
        editText,           // Zum Eintippen von Texten
    }

    [SerializeField] private Texture2D t2Dstandart;
    [SerializeField] private Texture2D t2DselectUnit;
    [SerializeField] private Texture2D t2DselectAsteroid;
    [SerializeField] private Texture2D t2DselectUnitAsteroid;
    [SerializeField] private Texture2D t2DselectUnitAsteroidEUnit;
    [SerializeField] private Texture2D t2DselectUnitAsteroidPPoint;
    [SerializeField] private Texture2D t2DselectEnemyUnit;
    [SerializeField] private Texture2D t2Ddrag;
    [SerializeField] private Texture2D t2DRotate;
    [SerializeField] private Texture2D t2DeditText;


    /// <summary>
    /// Last mode passed to Set. Get reports it.
    /// </summary>
    private Mode mode = Mode.standart;


    private static UIMouseCursor instance = null;
    public static UIMouseCursor Instance { get { return instance; } }


    private void Start()
    {
        if (instance == null)
        {
            instance = this;
        }

        // Runs for every instance, so each one resets the shared cursor to standard when it
        // starts.
        Set(Mode.standart);
    }

    private void Update()
    {
    }


    public static void Set(Mode m)
    {
        // The request is dropped and not stored, so a later instance does not replay it.
        if (instance == null) { return; }

        instance.mode = m;

        switch (m)
        {
            // Only hides the cursor; the texture already set stays, and mode still records hide.
            case Mode.hide:
                Screen.showCursor = false;
                break;
            case Mode.selectUnit:
                Screen.showCursor = true;
                // The hotspot (16,16) is measured from the texture's top-left corner.
                Cursor.SetCursor(instance.t2DselectUnit, new Vector2(16, 16), CursorMode.Auto);
                break;
            case Mode.selectAsteroid:
                Screen.showCursor = true;
                Cursor.SetCursor(instance.t2DselectAsteroid, new Vector2(16, 16), CursorMode.Auto);
                break;
            case Mode.selectUnitAsteroid:
                Screen.showCursor = true;
                Cursor.SetCursor(instance.t2DselectUnitAsteroid, new Vector2(16, 16), CursorMode.Auto);
                break;
            case Mode.selectUnitAsteroidEUnit:
                Screen.showCursor = true;
                Cursor.SetCursor(instance.t2DselectUnitAsteroidEUnit, new Vector2(16, 16), CursorMode.Auto);
                break;
            case Mode.selectUnitAsteroidPatrole:
                Screen.showCursor = true;
                Cursor.SetCursor(instance.t2DselectUnitAsteroidPPoint, new Vector2(16, 16), CursorMode.Auto);
                break;
            case Mode.selectEnemyUnit:
                Screen.showCursor = true;
                Cursor.SetCursor(instance.t2DselectEnemyUnit, new Vector2(16, 16), CursorMode.Auto);
                break;
            case Mode.drag:
                Screen.showCursor = true;
                Cursor.SetCursor(instance.t2Ddrag, new Vector2(16, 16), CursorMode.Auto);
                break;
            case Mode.rotate:
                Screen.showCursor = true;
                Cursor.SetCursor(instance.t2DRotate, new Vector2(16, 16), CursorMode.Auto);
                break;
            case Mode.editText:
                Screen.showCursor = true;
                // The text cursor uses its own hotspot, (16,6).
                Cursor.SetCursor(instance.t2DeditText, new Vector2(16, 6), CursorMode.Auto);
                break;

            case Mode.standart:
                Screen.showCursor = true;
                // A zero hotspot puts the click point at the top-left corner.
                Cursor.SetCursor(instance.t2Dstandart, Vector2.zero, CursorMode.Auto);
                break;

            default:
                // Reached only for a value outside the enumeration, such as a cast integer. The
                // stored mode is reset so Get stays within the known modes.
                instance.mode = Mode.standart;
                Debug.Log("Mode nicht behandelt: " + m.ToString());
                Screen.showCursor = true;
                Cursor.SetCursor(instance.t2Dstandart, Vector2.zero, CursorMode.Auto);
                break;
        }
    }


    public static Mode Get()
    {
        // Unity's bool test treats a destroyed instance as missing, which yields standart.
        if (instance) { return instance.mode; }

        return Mode.standart;
    }
}
