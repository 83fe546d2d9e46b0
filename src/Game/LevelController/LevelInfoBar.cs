/*
 * Shows the current and next level numbers (index + 1 and index + 2) and eases a progress bar
 * toward the fraction that LevelController reports. A progress event enables the component so that
 * Update runs, and Update lerps the fill and disables the component again once the fill reaches
 * its target.
 */
using Game.LevelController;
using UnityEngine;
using UnityEngine.UI;

namespace Game.LevelController
{
	public class LevelInfoBar : MonoBehaviour
	{
	    [SerializeField]
	    private float animSpeed = 15f;
	    [SerializeField]
	    private Image progresBar;
	    [SerializeField]
	    private Text levelText;
	    [SerializeField]
	    private Text nextLevelText;

	    private float targetProgress;

	    private void OnDestroy()
	    {
		    if(GameController.Instance != null)
		    {
			    GameController.Instance.OnGameStartEvent -= GameStart;
			    GameController.Instance.OnGameEndEvent -= GameEnd;
		    }
	    }

	    private void Awake()
	    {
		    GameController.Instance.OnGameStartEvent += GameStart;
		    GameController.Instance.OnGameEndEvent += GameEnd;
		    
		    LevelController.Instance.OnLevelProgressEvent += LevelProgressEvent;
	    }

	    private void GameStart(int level)
	    {
		    levelText.text = (level + 1).ToString();
		    nextLevelText.text = (level + 2).ToString();
		    progresBar.fillAmount = targetProgress = 0;
	    }

	    private void GameEnd()
	    {
	    }

	    private void LevelProgressEvent(float progress)
	    {
		    targetProgress = progress;
		    //Enable Update
		    enabled = true;
	    }

	    void Update()
	    {
		    // Unscaled time keeps the bar moving when timeScale changes. At animSpeed 15 and 60
		    // frames a second, each frame closes about a quarter of the remaining gap.
		    progresBar.fillAmount = Mathf.Lerp(progresBar.fillAmount, targetProgress, Time.unscaledDeltaTime * animSpeed);
		    if (Mathf.Approximately(progresBar.fillAmount, targetProgress))
		    {
			    //Disable Update
			    enabled = false;
		    }
	    }
	}
}
