/*
 * Applies one of several configured colour themes to the scene. It shows only the selected zone's
 * cross object and recolours the background, crowd, vignette, mask, spotlights and light disks.
 * SetRandomZone picks a zone uniformly.
 */
using UnityEngine;

public class ZoneManager : MonoBehaviour {

	[System.Serializable]
	public class ZoneInfo{
		public string name;
		public GameObject cross;
		public Color colorBG;
		public Color[] crowdColors;
		public Color crowdBG;
		public Color maskColor;
		public Color vignetteColor;
		public Color spotlightColor1;
		public Color spotlightColor2;
		public Color lightdiskColor1;
		public Color lightdiskColor2;
	}

	public ZoneInfo[] zones;


	public SpriteRenderer[] crowd;
	public SpriteRenderer crowdBG;
	public SpriteRenderer colorBG;

	public SpriteRenderer vignette;
	public SpriteRenderer mask;


	public SpriteRenderer spotlight1;
	public SpriteRenderer spotlight2;
	public SpriteRenderer spotlight3;
	public SpriteRenderer spotlight4;

	public SpriteRenderer lightDisk1;
	public SpriteRenderer lightDisk2;
	public SpriteRenderer lightDisk3;
	public SpriteRenderer lightDisk4;


	void Start(){
	}

	public void SetRandomZone(){
		// The int overload of Random.Range excludes the upper bound, so with three zones the
		// result is 0, 1 or 2.
		SetZone(Random.Range(0, zones.Length));
	}

	public void SetZone(int zoneIndex){
		// An index at or past the end leaves everything unchanged.
		if (zoneIndex < zones.Length) {
			for (int i = 0; i < zones.Length; i++) {
				zones [i].cross.SetActive (false);
			}

			ZoneInfo info = zones [zoneIndex];
			info.cross.SetActive (true);
			vignette.color = info.vignetteColor;
			mask.color = info.maskColor;

			colorBG.color = info.colorBG;
			crowdBG.color = info.crowdBG;

			// The loop count comes from the zone's crowd colours, so crowd needs at least that
			// many renderers. A child named Square, if present, gets the same colour.
			for (int i = 0; i < info.crowdColors.Length; i++) {
				crowd [i].color = info.crowdColors [i];
				Transform bg = crowd [i].transform.Find ("Square");
				if (bg != null) {
					bg.GetComponent<SpriteRenderer> ().color = info.crowdColors [i];
				}
			}

			// Spotlights 1 and 4 share the first colour and 2 and 3 the second; the light disks
			// below use the same pairing.
			spotlight1.color = info.spotlightColor1;
			spotlight4.color = info.spotlightColor1;

			spotlight2.color = info.spotlightColor2;
			spotlight3.color = info.spotlightColor2;

			lightDisk1.color = info.lightdiskColor1;
			lightDisk4.color = info.lightdiskColor1;

			lightDisk2.color = info.lightdiskColor2;
			lightDisk3.color = info.lightdiskColor2;
		}
	}
}
