/*
 * Scrolls a row of clones of a template leftward, keeping Number clones alive with xSpawn spacing.
 * Update clones until the count matches. LateUpdate, which runs after it, drops clones past xMin,
 * writes the shared text, moves only the first clone and snaps the rest behind it.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMarquee : MonoBehaviour {
    [SerializeField]
    private int number =0;
    public int Number {
        get {
            // Keeps the serialized count within 0..255, so a negative value spawns nothing.
            return Mathf.Clamp(number, 0, 255);
        }
    }
    public GameObject marqueeObject;
    public float xMin;
    public float xSpawn = 100;

    public float moveSpeed;

    public string text = "";

    List<GameObject> objects = new List<GameObject>();

    // Use this for initialization
    void Start () {
        // Only the clones are shown; the template stays hidden.
        marqueeObject.SetActive(false);
	}

    private void OnEnable() {
        ResetMarquee();
    }
    private void ResetMarquee() {
        for (int i = objects.Count - 1; i >= 0; i--) {
            Destroy(objects[i]);
            objects.RemoveAt(i);
        }
    }
    void Update() {
        while (objects.Count < Number) {
            GameObject newAdd = Instantiate(marqueeObject, transform);
            // With xSpawn 100 and two clones present, the third spawns at x 200; LateUpdate then
            // places it relative to the clone before it.
            Vector3 spawnLocation = new Vector3(xSpawn * objects.Count, 0, 0);
            newAdd.transform.localPosition = spawnLocation;
            newAdd.SetActive(true);
            objects.Add(newAdd);
        }
    }


    void LateUpdate () {

        if (objects == null) return;
        if (objects.Count < 1) return;

        //Shift indwidual markers
        for(int i = objects.Count - 1; i >= 0; i--) {
            if (objects[i].transform.localPosition.x < xMin) {
                Destroy(objects[i]);
                objects.RemoveAt(i);
            }
            else {
                TMPro.TMP_Text text = objects[i].GetComponent<TMPro.TMP_Text>();
                if (text != null) {
                    text.text = this.text;
                }
            }
        }

        if (objects.Count < 1) return;

        objects[0].transform.localPosition -= new Vector3(moveSpeed * Time.deltaTime, 0, 0);

        if (objects.Count < 2) return;

        

        for (int i = 1; i < objects.Count; i++) {
            Vector3 coords = objects[i].transform.localPosition;
            // Each clone sits exactly xSpawn right of the previous one, so only the first clone's
            // speed matters.
            coords.x = objects[i-1].transform.localPosition.x + xSpawn;
            objects[i].transform.localPosition = coords; 
        }
        

    }
}
