/*
 * Shows a game-over caption that builds up over about 0.2 s, or a button prompt while the song
 * waits paused, and otherwise clears and hides its text.
 */
using UnityEngine;
using TMPro;

namespace Rhythm {
    public class GameOverOverlay : MonoBehaviour {
        float timer;

        public TextMeshProUGUI textFront, textBack;

        public RhythmController controller;

        string str;

        bool gameOver = false;

        void Start() {
            timer = 0;
            str = "";
            // All children start hidden until one of the captions needs them.
            foreach (Transform child in this.transform) child.gameObject.SetActive(false);
        }

        void Update() {
            if (controller.song.gameOver) {
                // The first game-over update only shows the children. Later updates show str as
                // chosen in the previous update, then advance the timer. Each 0.033 s step grows
                // the newest letters to 200% and shrinks earlier ones, until plain GAME OVER from
                // 0.167 s.
                if (!gameOver) {
                    gameOver = true;
                    foreach (Transform child in this.transform) child.gameObject.SetActive(true);
                } else {
                    textBack.text = textFront.text = str;
                    timer += Time.deltaTime;
                    if (timer < 0.033f) {
                        str = "<size=200%>GA";
                    } else if (timer < 0.067f) {
                        str = "<size=150%>GA<size=200%>ME";
                    } else if (timer < 0.1f) {
                        str = "GA<size=150%>ME<size=200%> OV";
                    } else if (timer < 0.133f) {
                        str = "GAME<size=150%> OV<size=200%>ER";
                    } else if (timer < 0.167f) {
                        str = "GAME OV<size=150%>ER";
                    } else if (timer < 0.2f) {
                        str = "GAME OVER";
                    } else {
                        str = "GAME OVER";
                    }
                }
            } else if (controller.song.isPausedWait && !QuaroRaController.isPaused) {
                textBack.gameObject.SetActive(true);
                textFront.gameObject.SetActive(true);
                str = "<size=50%>HIT <c>Top</c>/<c>Top|2</c> OR <c>Low</c>/<c>Low|2</c>";
                textBack.text = textFront.text = str;
            }
             else {
                str = "";
                textBack.text = textFront.text = str;
                textBack.gameObject.SetActive(false);
                textFront.gameObject.SetActive(false);
            }
        }
    }
}
