// Stand-in for UnityEngine's navigation mesh, which can't be had here.
namespace UnityEngine.AI;

public enum NavMeshObstacleShape { Capsule, Box }
public class NavMeshObstacle : Component { public NavMeshObstacleShape shape; public Vector3 center, size; public bool carving; }
