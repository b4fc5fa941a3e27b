/*
 * Shows one prefab at a time as a child of a canvas for a given number of seconds. ShowNewItem
 * destroys any current item, spawns the new one and resets the clock. Update, using unscaled time,
 * slides the item up, wobbles it, slides it down and destroys it when its time is up.
 */
using Rewired;
using TMPro;
using UnityEngine;

public class ItemShowController : MonoBehaviour
{
    public Transform itemTransform;

    public float time = 0;
    public float length = 0;

    public void ShowNewItem(GameObject Prefab, Transform CanvasTransform, float TimeInSeconds)
    {

        //destroy previous (if it exists)
        if (itemTransform != null)
        {

            Destroy(itemTransform.gameObject);
            itemTransform = null;

        }

        //instantiate prefab as child of canvas transform
        itemTransform = Instantiate(Prefab, CanvasTransform, false).transform;
        itemTransform.localScale = new Vector3(800, 800, 1);
        itemTransform.localRotation = Quaternion.Euler(0, 0, 4.934f);

        //show item info
        time = 0;
        length = TimeInSeconds;

    }

    void Update()
    {

        if (itemTransform == null)
            return;

        //show item
        if (time < length) {

            float oldTime = time;

            time += Time.unscaledDeltaTime;
            float ratio = 1.0f;

            // During the first second, ratio is time squared. At 0.5 s the item sits at
            // 0.25*1000-1000 = -750 local Y, and its tilt eases down from 4.934 by 5 degrees times
            // time/length.
            if (time < 1.0f)
            {

                ratio = time * time;
                itemTransform.localRotation = Quaternion.Euler(0, 0, 4.934f - (time / length) * 5.0f);

            }
            else if(time > length - 1.0f)
            {

                // In the last second, ratio falls linearly from 1 to 0. For length 5 and time 4.5,
                // ratio is 0.5 and Y is -500.
                ratio = 1.0f - (time - (length - 1.0f));

            }
            else if (oldTime % 2.0f > time % 2.0f)
            {

                // Runs when time crosses a multiple of 2, which makes the remainder wrap. It picks
                // a new tilt of 2.75 to 6 degrees: positive in the first half of each 4-second
                // cycle, negative in the second.
                itemTransform.localRotation = Quaternion.Euler(0, 0, Random.Range(2.75f, 6.0f) * ((time % 4.0f) < 2.0f ? 1 : -1));

            }

            itemTransform.localPosition = new Vector3(0, ratio*1000 - 1000, 0);

        }
        else
        {

            //destroy
            Destroy(itemTransform.gameObject);
            itemTransform = null;

            time = 0;

        }

    }

}
