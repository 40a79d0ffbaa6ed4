/*
 * Scrolls a chain of block objects along -z beneath this transform to form an endless track. Init
 * clears old children and starts InitBlocks, which spawns five blocks 0.1 s apart. Each frame
 * Update moves the whole parent, and checkBlocks destroys any block whose first child has passed
 * removePoint, adding a fresh one at the farthest z that GetLastTableZ finds. Outside mainFlag,
 * speed ramps toward targetspeed unless GameOverFlag or pauseFlag is set. After every
 * 16+portalTerm counted spawns, the new block comes from BlockLastPresets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class RollingCity : MonoBehaviour {
    /// <summary>
    /// Both preset arrays are indexed by targetBlockNum, so each must have an entry at that index.
    /// </summary>
    public GameObject[] BlockPresets;
    public GameObject[] BlockLastPresets;
    /// <summary>
    /// A block's position is read from its child 0, for both removal and placement.
    /// </summary>
    public List<GameObject> CurrentBlockList;
    public int targetBlockNum;


    public float removePoint = 8.986f;
    public float speed = 1f;
    public float speedUpTime = 0f;
    /// <summary>
    /// The cap is checked before the step is added, so speed can overshoot: with 200, speed goes
    /// from 196.1 to 201.4 and then stops rising.
    /// </summary>
    public float targetspeed = 200f;

    public bool pauseFlag = false;
    public bool GameOverFlag = false;
    public bool mainFlag = false;
    public bool ShieldItemFlag = false;

    /// <summary>
    /// blockCnt must exceed 15+portalTerm, so with portalTerm 4 every 20th counted spawn uses
    /// BlockLastPresets.
    /// </summary>
    public int portalTerm;

    /// <summary>
    /// Only z is ever assigned, so spawned blocks sit at world x=0, y=0.
    /// </summary>
    Vector3 tempVec3 = new Vector3(0f, 0f, 0f);

    int blockCnt = 0;
    bool lastFlag = false;


    void Start() {
    }

    /// <summary>
    /// Every block is spawned by the coroutine, so the list fills over about half a second, not at
    /// once.
    /// </summary>
    public void Init(int m_blockNum) {
        mainFlag = true;
        speed = 0;
        blockCnt = 0;
        targetBlockNum = m_blockNum;

        StartCoroutine("InitBlocks");

    }


    void Update() {
        if (mainFlag) {
            // In this mode the track runs at a fixed 10 units/s, ignoring speed, pause and game
            // over.
            transform.position += new Vector3(0, 0, -1) * 10f * Time.deltaTime;
            checkBlocks();
            return;
        }

        if (GameOverFlag || pauseFlag) {
            return;
        }

        speedUpTime += Time.deltaTime;
        // Speed steps by 5.3 at most once per 0.1 s of accumulated time, independent of frame
        // rate.
        if (speedUpTime > 0.1f) {
            speedUpTime = 0f;

            if (speed < targetspeed) {
                speed += 5.3f;
            }
        }

        transform.position += new Vector3(0, 0, -1) * speed * Time.deltaTime;
        checkBlocks();
    }

    void checkBlocks() {
        for (int i = 0; i < CurrentBlockList.Count; i++) {
            if (CurrentBlockList[i].transform.GetChild(0).position.z < removePoint) {
                GameObject tempObj = CurrentBlockList[i];
                CurrentBlockList.RemoveAt(i);
                Destroy(tempObj);
				// Removals in this mode are not counted, but the check below still reads the
				// current blockCnt.
				if (!mainFlag) {
					blockCnt++;
				}

                if (blockCnt > 15 + portalTerm) {
                    lastFlag = true;
                    blockCnt = 0;
                } else {
                    lastFlag = false;
                }


                GameObject addBlock = Instantiate(lastFlag ? BlockLastPresets[targetBlockNum] : BlockPresets[targetBlockNum]);
                addBlock.transform.parent = transform;

                // The passed block is already out of the list and the new one is not yet in it, so
                // the new block lands at the farthest remaining child-0 z.
                tempVec3.z = GetLastTableZ();
                addBlock.transform.position = tempVec3;

                CurrentBlockList.Add(addBlock);
            }
        }
    }


    IEnumerator InitBlocks() {
        // The list is cleared first, so children still waiting for Destroy do not affect
        // GetLastTableZ.
        CurrentBlockList.Clear();
        for (int i = 0; i < transform.childCount; i++) {
            Destroy(transform.GetChild(i).gameObject);
        }

        transform.position = Vector3.zero;

        for (int i = 0; i < 5; i++) {
            // This count is unconditional, unlike in checkBlocks, so initial blocks always advance
            // toward the last preset.
            blockCnt++;

            if (blockCnt > 15 + portalTerm) {
                lastFlag = true;
                blockCnt = 0;
            } else {
                lastFlag = false;
            }

            GameObject addBlock = Instantiate(lastFlag ? BlockLastPresets[targetBlockNum] : BlockPresets[targetBlockNum]);
            addBlock.transform.parent = transform;

            tempVec3.z = GetLastTableZ();
            if (i > 0) {
                addBlock.transform.position = tempVec3;
            } else {
                // The transform was just zeroed, so this local z equals world z for the first
                // block.
                addBlock.transform.localPosition = new Vector3(0, 0, -19.25f);
            }

            CurrentBlockList.Add(addBlock);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Returns the largest child-0 world z, starting from 0, so an empty list or all-negative
    /// positions give 0.
    /// </summary>
    public float GetLastTableZ() {
        float lastZ = 0f;
        for (int i = 0; i < CurrentBlockList.Count; i++) {
            if (lastZ < CurrentBlockList[i].transform.GetChild(0).position.z) {
                lastZ = CurrentBlockList[i].transform.GetChild(0).position.z;
            }
        }
        return lastZ;
    }

	public void GameOver() {
		GameOverFlag = true;
	}

    public void SetTargetSpeed(float m_targetSpeed) {
        targetspeed = m_targetSpeed;
    }
}
