/*
 * Scales a sprite, times resizeFactor, to match the main camera's orthographic view on one or both
 * axes, on Start or when Resize is called.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class ResizerForCamera : MonoBehaviour {
	
	public enum ResizeType{
		OnlyX,
		OnlyY,
		BothXY,
		SaveAspect,
	};

	public float resizeFactor = 1.1f;
    public bool resizeOnStart = true;
	public ResizeType resizeType;

	SpriteRenderer _spr;

	void Awake(){
		_spr = GetComponent<SpriteRenderer>();
	}

	void Start(){
        if (resizeOnStart)
        {
            Resize();
        }
    }

	public void Resize(){
		Vector2 sprSize = _spr.sprite.bounds.size;
		// View height is twice orthographicSize, and width is height times aspect; for example,
		// size 5 at aspect 0.5 gives 5 by 10 units.
		Vector2 camSize = new Vector2 (Camera.main.aspect * Camera.main.orthographicSize * 2, Camera.main.orthographicSize * 2);
		if (resizeType == ResizeType.SaveAspect) {
			float scale = 1f;
            // The larger axis ratio wins, so the sprite covers both axes and overflows one. For a
            // 5x10 view and a 2x2 sprite, the ratios are 2.5 and 5, giving scale 5 × 1.1 = 5.5.
            if ((camSize.y/sprSize.y) > (camSize.x/sprSize.x))
            {
				scale = (camSize.y / sprSize.y) * resizeFactor;
			} else
            {
				scale = (camSize.x / sprSize.x) * resizeFactor;
			}
			// No mode changes the z scale.
			transform.localScale = new Vector3 (scale, scale, transform.localScale.z);
		} else if (resizeType == ResizeType.BothXY) {
			float xScale = (camSize.x / sprSize.x) * resizeFactor;
			float yScale = (camSize.y / sprSize.y) * resizeFactor;
			transform.localScale = new Vector3 (xScale, yScale, transform.localScale.z);
		} else if(resizeType == ResizeType.OnlyX){
			float xScale = (camSize.x / sprSize.x) * resizeFactor;
			transform.localScale = new Vector3 (xScale, transform.localScale.y, transform.localScale.z);
		} else if(resizeType == ResizeType.OnlyY){
			float yScale = (camSize.y / sprSize.y) * resizeFactor;
			transform.localScale = new Vector3 (transform.localScale.x, yScale, transform.localScale.z);
		}
	}
}
