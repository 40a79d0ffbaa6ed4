/*
 * Counts score from trigger hits: each collider tagged "Enemy" that enters adds one point, ScoreUp
 * adds any amount, and both refresh scoreText. A collider tagged "Stack" is handed to the
 * RacingCar through StackClear and RemoveStackObjList instead. Init resets the score to 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour {

    public RacingCar _playerM;

    public Text scoreText;
    public int scoreNum;

    // Use this for initialization
    void Start() {

    }
    public void Init() {
        scoreNum = 0;
        scoreText.text = scoreNum.ToString();
    }

    // Update is called once per frame
    void Update() {

    }

    private void OnTriggerEnter(Collider other) {

        if (other.tag == "Enemy") {
            scoreNum += 1;
            scoreText.text = scoreNum.ToString();
        } else if (other.tag == "Stack") {
            _playerM.StackClear();
            _playerM.RemoveStackObjList(other.gameObject);
        }
    }

    public void ScoreUp(int scoreAmount) {
        scoreNum += scoreAmount;
        scoreText.text = scoreNum.ToString();
    }



}
