/*
 * Renders one chart note as a head sprite, an optional saucer and a chain of line segments, then
 * breaks the note apart when it is hit. Start caches a camera-facing rotation and the segment
 * spacing, then calls Draw. Draw picks textures from the note's type character and touch flags,
 * rebuilds the cloned segments and records them in lineList. Update animates the head by cycling
 * the texture array that Draw chose. DrawHit detaches the head, saucer and recorded segments and
 * enables their LinePop so they fly off along swipeDirection, while DrawMiss simply redraws.
 */
using UnityEngine;
using System.Collections.Generic;

public class Note : MonoBehaviour
{
	public Transform preHeadPop;
	public bool beginTouch = false, endTouch = false;
	public int swipeDirection = 0;
	public int track;
	public float timeNote;
	public char type, sound;
		
	public int count = 1;
	public float gap = 0.01f;
	/// <summary>
	/// Seconds each head texture frame stays on screen before Update advances to the next one.
	/// </summary>
	float phase1End = 0.2f;
	float noteGap = 1.0f;
	int wingCnt = 1;
	int tailCnt;
	float tailGap, wingGap;
		
	public NoteGroup noteGroup;
	public Texture2D [] lines;
	Texture2D [] heads;
	public Texture2D [] headSingle, headSingleFever;
	public Texture2D [] headConn, headConnFever;
	public Texture2D [] headLeft, headLeftFever;
	public Texture2D [] headRight, headRightFever;
	int idxHead = 0;
	Transform head = null;
	float elapsed = 0;
		
	List<Transform> lineList = new List<Transform>();
		
	public Color [] colors;
	Color color;
	Quaternion angle, camAngle;
		
	// Use this for initialization
	void Start () 
	{
		// Splits the tail length into tailCnt+1 equal z steps and one swipe unit into wingCnt+1 x
		// steps, so with wingCnt 1 wingGap is 0.5.
		tailGap = noteGap / (tailCnt+1);
		wingGap = 1.0f / (wingCnt+1);
		camAngle = Camera.main.transform.rotation;
			
		// Keeps the camera's x and z angles but fixes yaw at 180 degrees, so the head and lines
		// share the camera's tilt from a fixed heading.
		Vector3 eulerAngles = camAngle.eulerAngles;
		eulerAngles.y = 180;
		angle = Quaternion.Euler(eulerAngles);
			
		head = transform.Find("Head");
		Draw();
	}
		
	// Update is called once per frame
	void Update () 
	{
		// Only heads with more than one frame animate; heads is assigned in Draw, which also nulls
		// head when the note has no valid head.
		if(head != null && heads.Length > 1)
		{
			elapsed += Time.deltaTime;
			if(elapsed >= phase1End)
			{
				elapsed = 0;
				idxHead ++;
				// Wraps back to the first frame so the animation loops, each frame lasting
				// phase1End seconds.
				if(idxHead >= heads.Length)
				{
					idxHead = 0;
				}
				head.renderer.material.mainTexture = heads[idxHead];
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the note's visuals from scratch and can run again (DrawMiss calls it), so it first
	/// removes clones left by any earlier call.
	/// </summary>
	public void Draw()
	{
		if(Global.isFever)
		{
			color = colors[1];
		}
		else
		{
			color = colors[0];
		}
			
		// Lines are fully opaque when the group has a hit effect and 70% opaque otherwise.
		color.a = (noteGroup.hitFx != null) ? 1 : 0.7f;
			
		bool noteValid = false;
		if(head != null)
		{
			// A '9' head always uses the connection textures; any other type gets a head only once
			// beginTouch is set, and '3' uses a flattened swipe head whose left or right textures
			// follow the sign of swipeDirection, with 0 counting as left.
			switch(type)
			{
			case '9': 
				heads = Global.isFever ? headConnFever : headConn; 
				noteValid = true;
				break;
			default: 
				if(beginTouch)
				{
					switch(type)
					{
					case '3':
						Vector3 headScale = new Vector3(0.11f, 1.0f, 0.06f);
						head.localScale = headScale;
						if (swipeDirection > 0) 
						{
							heads = Global.isFever ? headRightFever : headRight;
						}
						else
						{
							heads = Global.isFever ? headLeftFever : headLeft;
						}
						break;
					default:
						heads = Global.isFever ? headSingleFever : headSingle;
						break;
					}
					noteValid = true;
				}
				break;
			}
				
			// Without a valid head the child is destroyed and head nulled, which also stops
			// Update's animation.
			if(noteValid)
			{
				head.renderer.material.mainTexture = heads[idxHead];
				head.rotation = angle;
			}
			else
			{
				Destroy(head.gameObject);
				head = null;
			}
		}
			
		Transform saucer = transform.Find("Saucer");
		if(saucer != null)
		{
			// The saucer survives only for types '3' and '4' that have a valid head.
			if(!noteValid || (type != '3' && type != '4'))
			{
				Destroy(saucer.gameObject);
			}
		}
			
		Transform dup;
		// Each clone is detached before DestroyObject because destruction waits until the frame
		// ends; left parented, Find would keep returning it and the loop would never finish.
		while(dup = transform.Find("LineDup"))
		{
			dup.parent = null;
			DestroyObject(dup.gameObject);
		}
		lineList.Clear();
			
		Transform line = transform.Find("Line");
		if(line != null)
		{
			line.rotation = angle;
			// Every redraw restarts the segment chain from this fixed local position.
			line.localPosition = new Vector3(0, 0.1f, 0.05f);
				
			Material mat = line.renderer.material;
			Vector3 myPosition = line.localPosition;
			mat.mainTexture = lines[0];
			mat.color = color;
				
			int loop = 0;
			switch(type)
			{
			// Type '4' lays a tail along z: after beginTouch the first segment moves back one
			// tailGap and tailCnt-1 clones follow, or the line is removed when tailCnt is 0; after
			// endTouch only the end texture remains; otherwise the line plus tailCnt clones give
			// tailCnt+1 segments.
			case '4':
				if(beginTouch)
				{
					if(tailCnt == 0)
						Destroy(line.gameObject);
					else
					{
						myPosition.z += tailGap;
						line.localPosition = myPosition;
						lineList.Add(line);
						loop = tailCnt - 1;
					}
				}
				else if(endTouch)
				{
					mat.mainTexture = lines[1];
					lineList.Add(line);
				}
				else
				{
					lineList.Add(line);
					loop = tailCnt;
				}
					
				// InstanLine clones the previous segment, so each clone starts with that segment's
				// look and is then moved one tailGap further.
				for (int i = 0; i < loop; i++) 
				{
					line = InstanLine(line);
					myPosition.z += tailGap;
					line.localPosition = myPosition;
					lineList.Add(line);
				}
				break;
			// Type '3' starts one unit to the side and steps wingGap per segment, so each unit of
			// swipeDirection spans wingCnt+1 segments; with swipeDirection 3 and wingGap 0.5,
			// segments sit at x 1.0, 1.5, 2.0 and 2.5, and the end texture lands at 3.0.
			case '3':
				if(swipeDirection > 0)
				{
					myPosition.x += 1.0f;
					for (int i = 0; i < swipeDirection - 1; i ++)
					{
						mat.mainTexture = lines[0];
						line.localPosition = myPosition;
						lineList.Add(line);
						for (int j = 0; j < wingCnt; j++) 
						{
							line = InstanLine(line);
							myPosition.x += wingGap;
							line.localPosition = myPosition;
							lineList.Add(line);
						}
						line = InstanLine(line);
						// mat now points at the fresh clone, so the next pass or the end-texture
						// assignment textures that clone rather than earlier ones.
						mat =line.renderer.material;
						myPosition.x += wingGap;
					}
				}
				else
				{
					myPosition.x -= 1.0f;
					// Mirrors the positive branch and runs |swipeDirection|-1 times; a
					// swipeDirection of 0 lands here with only the end piece, at x -1.0.
					for(int i = 0; i > swipeDirection + 1; i --)
					{
						mat.mainTexture = lines[0];
						line.localPosition = myPosition;
						lineList.Add(line);
						for (int j = 0; j < wingCnt; j ++) 
						{
							line = InstanLine(line);
							myPosition.x -= wingGap;
							line.localPosition = myPosition;
							lineList.Add(line);
						}
						line = InstanLine(line);
						mat = line.renderer.material;
						myPosition.x -= wingGap;
					}
				}
					
				line.localPosition = myPosition;
				lineList.Add(line);
				mat.mainTexture = lines[1];
					
				// Unless the touch has ended, tailCnt tail segments continue from the end piece
				// along z.
				if(!endTouch)
				{
					for (int i = 0; i < tailCnt; i ++) 
					{
						line = InstanLine(line);
						mat = line.renderer.material;
						mat.mainTexture = lines[0];
						myPosition.z += tailGap;
						line.localPosition = myPosition;
						lineList.Add(line);
					}
				}
				break;
			// Types '5' and '6' start at the note's own x with the end texture on the first
			// segment, so the chain covers 0 to swipeDirection units; with swipeDirection 2 and
			// wingGap 0.5, pieces sit at 0, 0.5, 1.0, 1.5 and 2.0.
			case '5':
			case '6':
				if(swipeDirection > 0)
				{
					mat.mainTexture = lines[1];
					line.localPosition = myPosition;
					lineList.Add(line);
					for (int j = 0; j < wingCnt; j++) 
					{
						line = InstanLine(line);
						mat =line.renderer.material;
						mat.mainTexture = lines[0];
						myPosition.x += wingGap;
						line.localPosition = myPosition;
						lineList.Add(line);
					}
					line = InstanLine(line);
					mat =line.renderer.material;
					myPosition.x += wingGap;
						
					for (int i = 0; i < swipeDirection - 1; i ++)
					{
						mat.mainTexture = lines[0];
						line.localPosition = myPosition;
						lineList.Add(line);
						for (int j = 0; j < wingCnt; j++) 
						{
							line = InstanLine(line);
							myPosition.x += wingGap;
							line.localPosition = myPosition;
							lineList.Add(line);
						}
						line = InstanLine(line);
						mat =line.renderer.material;
						myPosition.x += wingGap;
					}
				}
				else
				{
					mat.mainTexture = lines[1];
					line.localPosition = myPosition;
					lineList.Add(line);
					for (int j = 0; j < wingCnt; j ++) 
					{
						line = InstanLine(line);
						mat = line.renderer.material;
						mat.mainTexture = lines[0];
						myPosition.x -= wingGap;
						line.localPosition = myPosition;
						lineList.Add(line);
					}
					line = InstanLine(line);
					mat = line.renderer.material;
					myPosition.x -= wingGap;
						
					for(int i = 0; i > swipeDirection + 1; i --)
					{
						mat.mainTexture = lines[0];
						line.localPosition = myPosition;
						lineList.Add(line);
						for (int j = 0; j < wingCnt; j ++) 
						{
							line = InstanLine(line);
							myPosition.x -= wingGap;
							line.localPosition = myPosition;
							lineList.Add(line);
						}
						line = InstanLine(line);
						mat = line.renderer.material;
						myPosition.x -= wingGap;
					}
				}
					
				line.localPosition = myPosition;
				lineList.Add(line);
				mat.mainTexture = lines[1];

				if(!endTouch)
				{
					for (int i = 0; i < tailCnt; i ++) 
					{
						line = InstanLine(line);
						mat = line.renderer.material;
						mat.mainTexture = lines[0];
						myPosition.z += tailGap;
						line.localPosition = myPosition;
						lineList.Add(line);
					}
				}
				break;
			default:
				Destroy(line.gameObject);
				break;
			}
		}
			
		DrawText();
	}
		
	/// <summary>
	/// Names the clone "LineDup", which is how Draw finds and removes it on the next redraw; the
	/// local scale is copied after reparenting so the clone matches its siblings.
	/// </summary>
	public Transform InstanLine(Transform ori)
	{
		Transform dup = Instantiate(ori) as Transform;
		dup.name = "LineDup";
		dup.parent = transform;
		dup.localScale = ori.localScale;
		return dup;
	}
		
	/// <summary>
	/// The number display is kept only for type '8', where it faces the camera and starts at count.
	/// </summary>
	public void DrawText()
	{
		Transform numPivot = transform.Find("TextPivot");
		if(numPivot != null)
		{
			if(type != '8')
			{
				DestroyObject(numPivot.gameObject);
			}
			else
			{
				numPivot.rotation = camAngle;
				MultiNum mn = numPivot.Find("Text").GetComponent<MultiNum>();
				mn.SetInitValue(count);
			}
		}
	}
	
	public void DrawMiss()
	{
		Draw();
	}
		
	/// <summary>
	/// Relies on the TextPivot child, which DrawText keeps only for type '8' notes.
	/// </summary>
	public void DrawHitMulti()
	{
		Transform numPivot = transform.Find("TextPivot");
		MultiNum mn = numPivot.Find("Text").GetComponent<MultiNum>();
		mn.SetValue(count);
		numPivot.Find("Board").GetComponent<FadeOut>().DrawHit();
	}
		
	public void DrawHit()
	{
		Transform headT = transform.Find("Head");
		if(headT != null)
		{
			// The pop effect spawns 0.11 above the head and 0.1 further along z.
			Vector3 pos = headT.position;
			pos.y += 0.11f;
			pos.z += 0.1f;
			Instantiate(preHeadPop, pos, headT.rotation);
			DestroyObject(headT.gameObject);
		
			// The saucer is released only when a head was still present.
			Transform saucer = transform.Find("Saucer");
			if(saucer != null)
			{
				saucer.parent = null;
				LinePop lp = saucer.GetComponent<LinePop>();
				lp.dir = new Vector3(swipeDirection, 0, 0);
				lp.enabled = true;
			}
		}
			
		// Detached segments keep moving under LinePop after this note is gone; clearing the list
		// keeps a second hit from releasing them again.
		for(int i = 0; i < lineList.Count; i ++)
		{
			lineList[i].parent = null;
			LinePop lp = lineList[i].GetComponent<LinePop>();
			lp.dir = new Vector3(swipeDirection, 0, 0);
			lp.enabled = true;
		}
		lineList.Clear();
			
		Transform textPivot = transform.Find("TextPivot");
		if(textPivot != null)
		{
			DestroyObject(textPivot.gameObject);
		}
	}
}
