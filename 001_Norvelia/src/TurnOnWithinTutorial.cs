/*
 * On start, hides the object unless the saved tutorial level falls within the set range, each end
 * inclusive or exclusive as chosen; it is checked only once.
 */
using UnityEngine;
using UnityEngine.UI;


public class TurnOnWithinTutorial : MonoBehaviour
{

	public int minTutLevel = -1;
	public int maxTutLevel = int.MaxValue;
	public bool minInclusive = true;
	public bool maxInclusive = true;
    // Start is called before the first frame update
    void Start()
    {
		int level = SaveData.TutorialLevel;

        gameObject.SetActive((minInclusive? (level >= minTutLevel): (level > minTutLevel)) && (maxInclusive?(level <= maxTutLevel): (level < maxTutLevel)));
    }
    
}
