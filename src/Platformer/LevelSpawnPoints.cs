/*
 * Holds the scene's spawn points and places the player and any followers at one of them. The name
 * overload turns a name into an index, and the index overload clamps it into range. The index
 * overload then cuts to the spawn point's camera, places the player, and places followers
 * according to FileStorage.variables.follower.
 */
using UnityEngine;
using Platformer.Components;

namespace Platformer
{
    public class LevelSpawnPoints : MonoBehaviour
    {
        [HideInInspector]
        public SpawnPoint[] spawnpoints;

        /// <summary>
        /// Returns the first index whose name matches, so with duplicate names the first one wins.
        /// It returns -1 for an empty array and 0 for an unknown name, so an unknown name falls
        /// back to the first point.
        /// </summary>
        public int FindSpawnPointByName(string spawnPoint)
        {
            if (spawnpoints.Length == 0)
            {
                Debug.LogWarning("No spawnpoints have been added!", gameObject);
                return -1;
            }

            int i = 0;
            foreach (SpawnPoint sp in spawnpoints)
            {
                if (sp.name == spawnPoint)
                {
                    return i;
                }
                i++;
            }

            Debug.LogWarning("Could not find spawnpoint of name " + spawnPoint + "!", gameObject);
            return 0;
        }

        public void PlaceCharacters(string spawnPoint)
        {
            if (spawnpoints.Length == 0)
            {
                Debug.LogWarning("No spawnpoints have been added!", gameObject);
                return;
            }
            else
            {
                // The -1 case can't reach here, because an empty array already returned above.
                PlaceCharacters(FindSpawnPointByName(spawnPoint));
            }
        }

        public void PlaceCharacters(int spawnPoint)
        {
            if (spawnpoints.Length == 0)
            {
                Debug.LogWarning("No spawnpoints have been added!", gameObject);
                return;
            }

            BaseCharacterController3D player = null;

            //Grab some required references before placing
            if (GameObject.FindGameObjectWithTag("Player") != null)
            {
                player = GameObject.FindGameObjectWithTag("Player").GetComponent<BaseCharacterController3D>();
            }

            if (player == null)
            {
                Debug.LogWarning("No player found!", gameObject);
                return;
            }

            //Clamp spawnpoint in case it got too large or too small
            spawnPoint = Mathf.Clamp(spawnPoint, 0, spawnpoints.Length - 1);

            SpawnPoint spawn = spawnpoints[spawnPoint];

            if (spawn.virtualCamera != null) //Move camera first to prevent rendering in wrong position on first frame
            {
                CameraOperator.CameraTween(spawn.virtualCamera, Cinemachine.CinemachineBlendDefinition.Style.Cut, 2f);
                // Snapping the parent follow camera stops its cart from easing in from its old
                // track position.
                DampedFollowCamera dampCam = spawn.virtualCamera.GetComponentInParent<DampedFollowCamera>();
                if (dampCam != null)
                {
                    dampCam.Snap();
                }
            }

            player.PlaceAtSpawnPoint(spawn);

            // An empty value means no follower. "All" places three fixed characters; any other
            // value is looked up as an object name.
            string follower = FileStorage.variables.follower;
            if (follower != "")
            {
                if (follower == "All")
                {
                    // GameObject.Find only returns active objects, and all three must be present,
                    // because these results are used without null checks.
                    BaseCharacterController3D partner = GameObject.Find("Quaver").GetComponent<BaseCharacterController3D>();
                    BaseCharacterController3D partner2 = GameObject.Find("Treble").GetComponent<BaseCharacterController3D>();
                    BaseCharacterController3D partner3 = GameObject.Find("Clef").GetComponent<BaseCharacterController3D>();

                    // The partners stand 0.5 units behind, right and left of the spawn.
                    partner.PlaceAtSpawnPoint(spawn, 0.5f * Vector3.back, -0.1f);
                    partner2.PlaceAtSpawnPoint(spawn, 0.5f * Vector3.right, -0.1f);
                    partner3.PlaceAtSpawnPoint(spawn, 0.5f * Vector3.left, -0.1f);
                }
                else
                {
                    GameObject followerObject = GameObject.Find(follower);
                    BaseCharacterController3D partner = followerObject != null ? followerObject.GetComponent<BaseCharacterController3D>() : null;
                    // Unlike the "All" branch, a missing follower here only logs an error.
                    if (partner != null)
                    {
                        partner.PlaceAtSpawnPoint(spawn, 0.5f * Vector3.back, -0.1f);
                    }
                    else
                    {
                        Debug.LogError("Follower " + follower + " not found!", gameObject);
                    }
                }
            }
        }
    }
}
