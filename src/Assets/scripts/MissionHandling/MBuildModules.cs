/*
 * Tags its Module with the build-modules ability in Awake and exposes a serialized range and the
 * serialized array of buildable prefab templates.
 */
using UnityEngine;

public class MBuildModules : Module
{

    [SerializeField]
    private GameObject[] buildableModulePrefabs; //templates
    [SerializeField]
    private float range = 20;

    public float Range
    {
        get
        {
            return range;
        }
    }

    void Awake()
    {
        ability = Module.Abilitys.buildModules;
    }

    void Update()
    {

    }

    public GameObject[] GetBuildableTemplates()
    {
        return buildableModulePrefabs;
    }

}
