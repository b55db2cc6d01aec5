/*
 * Lazily created single instance, not a MonoBehaviour, that lists registered projectiles and
 * destroys one by its ProjectileID string.
 */
using System.Linq;
using UnityEngine;

class ProjectileManager
{
    public static ProjectileManager _instance = null;

    public static ProjectileManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ProjectileManager();
            }

            return _instance;
        }
    }

    private ProjectileManager() { }

    System.Collections.Generic.List<ProjectileScript> projectiles = new System.Collections.Generic.List<ProjectileScript>();

    internal void RemoveProjectile(string projectileId)
    {
        Debug.Log(projectileId);
        var s = projectiles.SingleOrDefault(x => x.ProjectileID == projectileId);
        // Unity's object truth test is false both when no projectile matches and when the match is
        // already destroyed. SingleOrDefault throws if two projectiles share an ID.
        if (s)
        {
            Object.Destroy(s.gameObject);
            projectiles.Remove(s);
        }
    }

    internal void RegisterProjectile(ProjectileScript projectileScript)
    {
        projectiles.Add(projectileScript);
    }
}
