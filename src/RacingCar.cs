/*
 * Controls the player's car: lane changes from taps or arrow keys, collisions with enemies and
 * pickups, the shield timer and the stack bonus chain. Collisions drive most of the state. An
 * enemy is either destroyed by an active shield or ends the run through GameOver, which also stops
 * RollingCity, EnemySpawn and ShinyRacingManager. Shield and gate pickups add shield time, and
 * stack pickups raise stackCnt and the score. currentStackObjList holds the stacks EnemySpawn
 * placed, and RefreshStackList shows on each the display child that matches stackCnt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RacingCar : MonoBehaviour {

    public RollingCity _rcM;
    public EnemySpawn _esM;
    public ShinyRacingManager _srM;
    public ScoreManager _scoreM;

    public GameObject[] playerArray;
    public GameObject dieEffect;
    public GameObject explodeEffectPrefabs;
    public GameObject explodeshieldEffectPrefabs;
    public GameObject shieldEffect;
    public GameObject explodestackEffect;
    public Text shieldText;
    public Text shieldTextPlayer;
    public GameObject shiledObj;
    /// <summary>
    /// Both WidthPos and camRot are indexed by currentPos, so each needs entries for lanes 0 to 5.
    /// </summary>
    public float[] WidthPos;
    public float[] camRot;
    public float moveSpeed;
    public GameObject mainCamObj;
    public AudioSource movingSound;
    public AudioSource gateSound;
    public AudioSource shieldSound;
    public AudioSource[] stackBonusSound;
    public AudioSource enemyCrashSound;

    public List<GameObject> currentStackObjList;

    public bool pauseFlag;
    public bool canStack;
    public bool canGate;
    public bool GameOverFlag;
    public bool shieldFlag;
    public float shieldTimer;

    /// <summary>
    /// Lane index from 0, reached by moving left, to 5; every run starts in lane 3.
    /// </summary>
    public int currentPos = 3;
    public int stackCnt;

    /// <summary>
    /// Display taken from the last stack picked up, kept so the next pickup can destroy it first.
    /// </summary>
    GameObject scoreTextObj;
    
    public void Init()
    {
        transform.GetChild(0).gameObject.SetActive(true);
        StackClear();
        currentStackObjList.Clear();
        Invoke("RefreshStackList",0.1f);
        currentPos = 3;
        transform.position = new Vector3(WidthPos[currentPos], transform.position.y, transform.position.z);
        mainCamObj.transform.eulerAngles = new Vector3(mainCamObj.transform.eulerAngles.x, camRot[currentPos], camRot[currentPos]);
        // Both shield end steps run so a restart begins with no shield effect, text or object
        // showing.
        shieldEventEndReady();
        shieldEventEnd();
    }

    void Start () {
        mainCamObj = Camera.main.gameObject;
    }
    
    void Update () {
        if (GameOverFlag|| pauseFlag)
        {
            return;
        }
        // Under 0.5 seconds the shield effect is hidden while the shield still protects; below
        // zero the shield ends.
        if (shieldFlag)
        {
            shieldTimer -= Time.deltaTime;
            if (shieldTimer > 0.0f)
            {
                shieldText.text = shieldTimer.ToString("0.0");
                shieldTextPlayer.text = shieldTimer.ToString("0.0");
            }
            // shieldEventEnd does not reset shieldTimer, so the small negative value it reached
            // remains and the next AddShieldTime adds to it: -0.02 plus 5 gives 4.98.
            if (shieldTimer < 0.0f)
            {
                shieldEventEnd();
            }
            else if (shieldTimer < 0.5f && shieldEffect.activeSelf == true)
            {
                shieldEventEndReady();
            }
        }
        if (Input.GetMouseButtonDown(0))
        {
            // Taps in the top 17 percent of the screen are ignored; below that, the left half
            // moves left and the right half moves right.
            if (Input.mousePosition.y < Screen.height * 0.83f)
            {
                if (Input.mousePosition.x < Screen.width * 0.5f)
                {
                    LeftMove();
                }
                else
                {
                    RightMove();
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            LeftMove();
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            RightMove();
        }
    }

    /// <summary>
    /// Moves one lane left unless already in lane 0. The car slides over 0.35 minus moveSpeed
    /// seconds, so a moveSpeed of 0.1 gives 0.25. The model tilts to 25 degrees in 0.1 seconds and
    /// straightens after 0.15, and the camera turns its y and z angles to that lane's camRot.
    /// </summary>
    void LeftMove()
    {
        if (currentPos > 0)
        {
			currentPos--;
			iTween.MoveTo(this.gameObject, iTween.Hash("x", WidthPos[currentPos], "time", 0.35f-moveSpeed));

			iTween.RotateTo(transform.GetChild(0).gameObject, iTween.Hash("z", 25.0f, "time", 0.1f));
			iTween.RotateTo(transform.GetChild(0).gameObject, iTween.Hash("z", 0.0f, "time", 0.35f, "delay", 0.15f));

			iTween.RotateTo(mainCamObj, iTween.Hash("y", camRot[currentPos], "z", camRot[currentPos], "time", 0.35f));
		}
    }

    /// <summary>
    /// Mirror of LeftMove, stopping at lane 5 and tilting to -25 degrees.
    /// </summary>
    void RightMove()
    {
        if (currentPos < 5)
        {
			currentPos++;
			iTween.MoveTo(this.gameObject, iTween.Hash("x", WidthPos[currentPos], "time", 0.35f-moveSpeed));

			iTween.RotateTo(transform.GetChild(0).gameObject, iTween.Hash("z", -25.0f, "time", 0.1f));
			iTween.RotateTo(transform.GetChild(0).gameObject, iTween.Hash("z", 0.0f, "time", 0.35f, "delay", 0.15f));
			iTween.RotateTo(mainCamObj, iTween.Hash("y", camRot[currentPos], "z", camRot[currentPos], "time", 0.35f));
		}
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Enemy")
        {
            // With a shield, the explosion is parented to the enemy's parent so it scrolls away
            // with the block; without one it stays unparented and the run ends.
            if (shieldFlag)
            {
                if (_srM.saveLoad.soundOn)
                {
                    enemyCrashSound.Play();
                }
                GameObject tempObj = Instantiate(explodeEffectPrefabs);
                
                tempObj.transform.parent = other.transform.parent;
                tempObj.transform.position = other.transform.position;
                Destroy(other.gameObject);
            }
            else
            {
                GameObject tempObj = Instantiate(explodeEffectPrefabs);
                tempObj.transform.position = other.transform.position;
                Destroy(other.gameObject);
                GameOver();
            }
        }
        else if (other.tag == "Shield")
        {
            ShieldEvent(other.gameObject);
        }
        else if (other.tag == "Gate")
        {
            gateEvent();
        }
        else if (other.tag == "Stack")
        {
            StackEvent();
            if (scoreTextObj!=null)
            {
                Destroy(scoreTextObj);
                scoreTextObj = null;
            }
            // Child 3 of a stack is its display; it is moved onto the car before
            // RemoveStackObjList destroys the stack, so it survives to scale and fade.
            scoreTextObj = other.transform.GetChild(3).gameObject;
            scoreTextObj.transform.parent = transform;
            iTween.ScaleTo(scoreTextObj, new Vector3(0.5f, 0.5f, 0.5f), 0.8f);
            iTween.ColorTo(scoreTextObj, iTween.Hash("a", 0f, "time", 0.35f, "delay", 0.3f)) ;
            RemoveStackObjList(other.gameObject);
        }
    }

    /// <summary>
    /// A shield pickup also raises ShieldItemFlag on EnemySpawn and RollingCity and adds 5 seconds.
    /// </summary>
    public void ShieldEvent(GameObject target)
    {
        if (_srM.saveLoad.soundOn)
        {
            shieldSound.Play();
        }
        GameObject tempObj = Instantiate(explodeshieldEffectPrefabs);
        tempObj.transform.position = this.transform.position;
        Destroy(target);
        _esM.ShieldItemFlag = true;
        _rcM.ShieldItemFlag = true;
        AddShieldTime(5.0f);
    }

    /// <summary>
    /// Time accumulates rather than resets: a shield picked up with 1.2 seconds left gives 6.2.
    /// </summary>
    public void AddShieldTime(float m_shieldTime)
    {
        shieldFlag = true;
        shieldEffect.SetActive(true);
        shieldTimer += m_shieldTime;
        shieldText.text = shieldTimer.ToString("0.0");
        shieldTextPlayer.text = shieldTimer.ToString("0.0");
        shieldText.gameObject.SetActive(true);
        shiledObj.SetActive(true);
    }

    void shieldEventEndReady()
    {
        shieldEffect.SetActive(false);
    }

    void shieldEventEnd()
    {
        shieldFlag = false;
        _esM.ShieldItemFlag = false;
        _rcM.ShieldItemFlag = false;
        shieldText.gameObject.SetActive(false);
        shiledObj.SetActive(false);
    }

    void StackEvent()
    {
        // canStack ignores further triggers for one second, until StackEvent2 clears it.
        if (canStack)
        {
            return;
        }
        canStack = true;

        if (_srM.saveLoad.soundOn)
        {
            // The sound is picked before the increment, so stackBonusSound needs entries 0 to 5.
            stackBonusSound[stackCnt].Play();
        }
        // stackCnt stops at 5, so the score per stack goes 100, 200, 300, 400, 500 and stays at
        // 500 until StackClear.
        if (stackCnt < 5)
        {
            stackCnt++;
            _srM.StackChange(stackCnt);
        }
        _scoreM.ScoreUp(stackCnt * 100);
        explodestackEffect.SetActive(true);
        
        Invoke("StackEvent2", 1.0f);
    }

    public void StackClear()
    {
        stackCnt = 0;
        _srM.StackChange(stackCnt);
    }
    
    void StackEvent2()
    {
        explodestackEffect.SetActive(false);
        canStack = false;
    }

    void gateEvent()
    {
        // As with stacks, canGate ignores further triggers for one second; each gate speeds the
        // game up and adds 3 seconds of shield.
        if (canGate)
        {
            return;
        }
        canGate = true;

        if (_srM.saveLoad.soundOn)
        {
            gateSound.Play();
        }
        Debug.Log("aaaa");
        _srM.SpeedUp();

        AddShieldTime(3.0f);
        Invoke("gateEvent2", 1.0f);
    }

    void gateEvent2()
    {
        canGate = false;
    }

    public void GameOver()
    {
        dieEffect.SetActive(true);
        _rcM.GameOver();
        _esM.GameOver();
        _srM.GameOver();

        GameOverFlag = true;
        // The model's tween is stopped and its tilt reset before hiding, so Init shows it upright;
        // the die effect hides after 2 seconds.
        iTween.Stop(transform.GetChild(0).gameObject);
        transform.GetChild(0).transform.eulerAngles = Vector3.zero;
        transform.GetChild(0).gameObject.SetActive(false);
        Invoke("DieEffectHide", 2.0f);
    }
    void DieEffectHide()
    {
        dieEffect.SetActive(false);
    }
    /// <summary>
    /// For each tracked stack, child 3's children from index 1 on are switched so only child
    /// stackCnt + 1 is active: with stackCnt 2, only child 3 shows. Child 0 is never touched.
    /// </summary>
    public void RefreshStackList()
    {
        for (int i=0;i<currentStackObjList.Count;i++)
        {
            for (int j = 1; j < currentStackObjList[i].transform.GetChild(3).childCount; j++ )
            {
               if (j == (stackCnt+1))
               {
                    currentStackObjList[i].transform.GetChild(3).GetChild(j).gameObject.SetActive(true);
               }
               else
               {
                    currentStackObjList[i].transform.GetChild(3).GetChild(j).gameObject.SetActive(false);
                }
                
            }
        }
    }
    /// <summary>
    /// Adding and removing both schedule a refresh 0.1 seconds after the list changes.
    /// </summary>
    public void AddStackObjList(GameObject targetObj)
    {
        currentStackObjList.Add(targetObj);
        Invoke("RefreshStackList", 0.1f);
    }
    public void RemoveStackObjList(GameObject targetObj)
    {
        currentStackObjList.Remove(targetObj);
        Destroy(targetObj);
        Invoke("RefreshStackList", 0.1f);
    }
    /// <summary>
    /// Activates only playerArray[numb]; a numb outside the array hides every entry.
    /// </summary>
    public void setPlayer(int numb)
    {
        for (int i=0;i< playerArray.Length;i++)
        {
            if (i == numb)
            {
                playerArray[i].SetActive(true);
            }
            else
            {
                playerArray[i].SetActive(false);
            }
        }
    }
}
