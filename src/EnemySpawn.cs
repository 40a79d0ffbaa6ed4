/*
 * Scrolls a chain of track blocks toward the player and recycles them into an endless road. The
 * object itself moves along -z at a speed that ramps up toward targetspeed, and its children are
 * the block prefabs. Child 0 of each block gives the z used both to decide removal and to place
 * the next block. InitBlocks lays out five blocks, and Update replaces any block that has passed
 * removePoint with a fresh preset placed at the farthest marker. SetEnemy fills the rows of each
 * new block and registers stacks with RacingCar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawn : MonoBehaviour {

    public RacingCar _playerM;
    public GameObject EmptyEnemy;
    public GameObject[] EnemyPresets;


    /// <summary>
    /// Active blocks; the recycle check and GetLastTableZ both read child 0 of each.
    /// </summary>
    public List<GameObject> CurrentBlockList;

    public GameObject itemPrefab;
    public GameObject stackPrefab;
    public int themaNumber;
    public float speedUpTime;

    public bool pauseFlag;
    public bool GameOverFlag;
    public bool ShieldItemFlag;

    /// <summary>
    /// Row counters that persist across blocks and are reset only by Init, so stacks and items are
    /// spaced by rows over the whole run rather than per block.
    /// </summary>
    public int itemCnt;
    public int stackCnt;


    public float removePoint = 8.986f;
    public float speed = 1f;
    public float targetspeed = 100f;
    Vector3 tempVec3 = new Vector3(0f, 0f, 0f); 
   
    void Start () {

        StartCoroutine("InitBlocks");

    }
    public void Init()
    {
        speed = 0f;

        transform.position = Vector3.zero;
        StartCoroutine("InitBlocks");
        itemCnt = 0;
        stackCnt = 0;
    }
	
	
	void Update () {
        if (GameOverFlag || pauseFlag)
        {
            return;
        }
        // Speed rises by 3.5 each time more than 0.1 seconds have gathered, and can pass
        // targetspeed by one step: from 98 it goes to 101.5 and then stops rising.
        speedUpTime += Time.deltaTime;
        if (speedUpTime > 0.1f)
        {
            speedUpTime = 0;
            if (speed < targetspeed)
            {
                speed += 3.5f;
            }
        }
        // Moving the parent moves every block, so blocks need no motion of their own.
        transform.position += new Vector3(0f, 0f, -1f)* speed * Time.deltaTime;

        for (int i = 0; i < CurrentBlockList.Count; i++)
        {
            // A passed block is destroyed and replaced rather than moved; its stack objects are
            // first dropped from the player's list so RacingCar keeps no references to destroyed
            // ones.
            if (CurrentBlockList[i].transform.GetChild(0).position.z < removePoint)
            {
                GameObject tempBlock = CurrentBlockList[i];
                CurrentBlockList.RemoveAt(i);
                _playerM.currentStackObjList.RemoveAll(stack => stack.transform.IsChildOf(tempBlock.transform));
                Destroy(tempBlock);
                GameObject tempNewBlock = Instantiate(EnemyPresets[themaNumber]);
                tempNewBlock.transform.parent = this.transform;


                SetEnemy(tempNewBlock.transform);


                // GetLastTableZ runs before the new block joins the list, so the block goes at the
                // farthest marker among the remaining blocks.
                tempVec3.z = GetLastTableZ();

                tempNewBlock.transform.position = tempVec3;

                CurrentBlockList.Add(tempNewBlock);
            }
        }
	}
    IEnumerator InitBlocks()
    {
        CurrentBlockList.Clear();
        // Destroy takes effect at the end of the frame, so looping by childCount here still visits
        // every old child.
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Destroy(this.transform.GetChild(i).gameObject);
        }
        this.transform.position = new Vector3(0f, 0f, 0f);
        // Five blocks are built, one per 0.1 seconds. The first is EmptyEnemy at local z -19.25
        // and is left unfilled, and each later one is filled and placed at the farthest marker so
        // far.
        for (int i = 0; i < 5; i++)
        {
            GameObject temp = Instantiate((i == 0) ? EmptyEnemy : EnemyPresets[themaNumber]);
            temp.transform.parent = this.transform;
            if (i > 0)
            {
                SetEnemy(temp.transform);
            }
            tempVec3.z = GetLastTableZ();
            if (i > 0)
            {
                temp.transform.position = tempVec3;
            }
            else
            {
                temp.transform.localPosition = new Vector3(0f, 0f, -19.25f);
            }
            CurrentBlockList.Add(temp);

            yield return new WaitForSeconds(0.1f);
        }

    }
    /// <summary>
    /// Row j of targetTr is child j, with child 0 skipped, and each row's children are its lanes;
    /// randomPos is 0 to 5 because Random.Range excludes its integer upper bound.
    /// </summary>
    public void SetEnemy(Transform targetTr)
    {
        for (int j = 1; j < targetTr.childCount; j++)
        {
            int randomPos = UnityEngine.Random.Range(0, 6);

            itemCnt++;
            stackCnt++;

            // A stack needs more than 35 rows since the last one and a row with neighbours on both
            // sides, since rows j-1 and j+1 are switched off around it; otherwise the counter
            // keeps rising until the next eligible row. Stacks take priority over items, and a row
            // with neither gets its chosen lane child activated.
            if (stackCnt > 35 && j != 1 && j != targetTr.childCount - 1)
            {
                stackCnt = 0;
                GameObject temp = Instantiate(stackPrefab);
                temp.transform.parent = targetTr.GetChild(j);
                temp.transform.position = targetTr.GetChild(j).GetChild(randomPos).transform.position;
                _playerM.AddStackObjList(temp);
                targetTr.GetChild(j - 1).gameObject.SetActive(false);
                targetTr.GetChild(j + 1).gameObject.SetActive(false);
            }
            else if (itemCnt > 235)
            {
                itemCnt = 0;
                GameObject temp = Instantiate(itemPrefab);
                temp.transform.parent = targetTr.GetChild(j);
                temp.transform.position = targetTr.GetChild(j).GetChild(randomPos).transform.position;
            }
            else
            {
                targetTr.GetChild(j).GetChild(randomPos).gameObject.SetActive(true);
            }
        }
    }


    /// <summary>
    /// Returns the largest world z of any block's child 0, but never less than 0: an empty list or
    /// markers all behind the origin give 0.
    /// </summary>
    public float GetLastTableZ()
    {
        float tempPoint = 0f;
        for (int i = 0; i < CurrentBlockList.Count; i++)
        {
            if (tempPoint < CurrentBlockList[i].transform.GetChild(0).position.z)
            {
                tempPoint = CurrentBlockList[i].transform.GetChild(0).position.z;
            }
        }
        return tempPoint;
    }

    public void GameOver()
    {
        GameOverFlag = true;
    }
    public void SetTargetSpeed(float m_targetSpeed)
    {
        targetspeed = m_targetSpeed;
    }

}
