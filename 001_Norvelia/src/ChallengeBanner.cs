/*
 * Fills a tally banner with challenge text after the base load, looking up the challenge through
 * the index held in cachedData.
 */
using UnityEngine;
using TMPro;

public class ChallengeBanner : TallyBanner {

	public TextMeshProUGUI noun;
	public TextMeshProUGUI verb;
	public override void LoadInData(TallyBannerData data) {
		base.LoadInData(data);
		if (data.cachedData==null) {
			return;
		}
		ChallengeRefData refData = (ChallengeRefData)ChallengeManager.Challenges[(int)data.cachedData];
		// The flag passed to GenerateString is true only when neither the verb nor the noun field
		// is assigned.
		dynamicText.text=ChallengeManager.allChallengeData[refData.refIndex].GenerateString(verb==null && noun==null);
		if (verb!=null) {
			verb.text=ChallengeManager.allChallengeData[refData.refIndex].Verb;
		}
		if (noun!=null) {
			noun.text=ChallengeManager.allChallengeData[refData.refIndex].Noun;
		}
	}
}
