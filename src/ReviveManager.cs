/*
 * Runs the revive panel's countdown and, when it runs out, gives up the revive by calling
 * ContinueEvent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReviveManager : MonoBehaviour {

    public GameObject GlowRevive;
	public ShinyRacingManager _srM;

    public Image timerImg;
    float currentTime;
    public float targetTime = 10f;
    float reviveSelectTime = 10f;
    /// <summary>
    /// Each enabling resets the countdown and drops the panel and its glow from local y 2500 to 0
    /// with a one-second elastic ease.
    /// </summary>
    private void OnEnable()
    {
        reviveSelectTime = targetTime;
        transform.localPosition = new Vector3(0f, 2500f, 0f);
        GlowRevive.transform.localPosition = new Vector3(0f, 2500f, 0f);
        iTween.MoveTo(this.gameObject, iTween.Hash("y", 0f, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeOutElastic));
        iTween.MoveTo(GlowRevive, iTween.Hash("y", 0f, "time", 1f, "islocal", true, "easetype", iTween.EaseType.easeOutElastic));
    }

    void Start () {
		
	}
	
	void Update () {
        currentTime += Time.deltaTime;
        // Ticks are fixed at 0.035 seconds, at most one per frame, so below about 28 frames per
        // second the countdown slows: at 20 frames per second, 10 seconds take about 14.3. At
        // zero, ContinueEvent is called on every tick until the panel is disabled.
        if (currentTime > 0.035f )
        {
            currentTime -= 0.035f;
            reviveSelectTime -= 0.035f;
            if (reviveSelectTime <= 0f)
            {
				_srM.ContinueEvent();
			}
            timerImg.fillAmount = reviveSelectTime / targetTime;
        }
	}
}
