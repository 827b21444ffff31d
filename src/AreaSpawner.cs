using UnityEngine;

[RequireComponent(typeof(Collider))]
public class AreaSpawner : MonoBehaviour{

    private Collider _collider;

    [SerializeField]
    private GameObject[] _spawnItems;

    [SerializeField]
    private int _defaultSpawnCount = 5; //default for if no argument count is supplied.

    private void Awake()
    {
        _collider = GetComponent<Collider>();
    }


    /// <summary>
    /// Spawns items inside of a certain area.
    /// </summary>
    public void Spawn()
    {
        Spawn(_defaultSpawnCount);
    }

    /// <summary>
    /// Spawns items inside of an area with a custom spawn count.
    /// </summary>
    public void Spawn(int spawnCount)
    {
        // A zero or negative count spawns nothing.
        for (int i = 0; i < spawnCount; i++){
            var position = GetRandomSpawnPosition();
            // The int overload excludes the maximum, giving indices 0 to Length - 1. The array
            // must hold at least one prefab.
            var prefab = _spawnItems[Random.Range(0, _spawnItems.Length)];

            Instantiate(prefab, position, Random.rotation);
        }
    }

    private Vector3 GetRandomSpawnPosition()
    {
        // Samples the world-space axis-aligned bounds. With bounds from -2 to 2 on x, x falls in
        // [-2, 2].
        return new Vector3(Random.Range(_collider.bounds.min.x, _collider.bounds.max.x),
            Random.Range(_collider.bounds.min.y, _collider.bounds.max.y),
            Random.Range(_collider.bounds.min.z, _collider.bounds.max.z));
    }
}
