/*
 * Tracks one button's held state and turns each per-frame value written to key into flags that
 * stay true for a single frame on press and release.
 */
namespace Merge
{
	public struct MergeButton
	{
		public bool OnKeyDown;
		
		public bool OnKeyUp;
		
		public bool KeyDown;
		
		public bool key
		{
			set
			{
				if(value && !KeyDown) 
				{ 
					OnKeyDown = true; 
					OnKeyUp = false; 
					KeyDown = true;
				} 
				else if (value && KeyDown) 
				{ 
					OnKeyDown = false; 
				}
				else if (!value && !KeyDown) 
				{ 
					OnKeyUp = false; 
				}
				else if (!value && KeyDown) 
				{ 
					OnKeyDown = false; 
					OnKeyUp = true; 
					KeyDown = false; 
				}
			}
		}
	}
}
