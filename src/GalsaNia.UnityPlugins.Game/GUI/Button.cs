/*
 * A sprite button whose look follows a four-value state: each state maps to an atlas region by its
 * enum number or, when StateNames is set, by name lookup. Changing state, atlas, names or base
 * scale recomputes source region and pixel size. Hover affects only Default and Hover, and special
 * mode lets mouse events and picking through in any state.
 */
using System;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;


namespace GalsaNia.UnityPlugins.Game.GUI
{
	public class Button : GuiSpriteScalable, IInteractable, IPickable, ISelectable, ILocalizable
	{
		/// <summary>
		/// Order matters: methods compare with &lt;=, so higher states block changes made from
		/// lower ones.
		/// </summary>
		public enum State
		{
			Default = 0,
			Hover = 1,
			Selected = 2,
			Disabled = 3
		};

		private State _state = State.Default;
		public bool Selected
		{
			get { return (_state == State.Selected); }
		}

		bool _isSpecialMode = false;
		public void SetSpecialMode()
		{
			_isSpecialMode = true;
		}

		public Button(string name) : base(name) { }

		private string _toolTip = null;
		public string ToolTip
		{
			get { return _toolTip; }
			set
			{
				if (_toolTip != value)
				{
					_toolTip = value;
					UpdateProperties();
				}
			}
		}

		private string _toolTipLocaKey = null;
		public string ToolTipLocaKey
		{
			get { return _toolTipLocaKey; }
			set
			{
				if (_toolTipLocaKey != value)
				{
					_toolTipLocaKey = value;
					Localize();
				}
			}
		}

		private string[] _stateNames = null;
		public string[] StateNames
		{
			get { return _stateNames; }
			set
			{
				if (_stateNames != value)
				{
					_stateNames = value;
					UpdateStateAndSourceRegion(_state);
					UpdateProperties();
				}
			}
		}

		private ImageAtlas _imageAtlas = null;
		public ImageAtlas ImageAtlas
		{
			get { return _imageAtlas; }
			set
			{
				if (_imageAtlas != value)
				{
					_imageAtlas = value;
					TextureAtlas = _imageAtlas.Atlas;
					UpdateStateAndSourceRegion(State.Default);
					UpdateProperties();
				}
			}
		}

		internal override void MouseEnter()
		{
			// Selected and Disabled keep their look on hover.
			if (_state <= State.Hover)
			{
				base.MouseEnter();
				UpdateStateAndSourceRegion(State.Hover);
			}
			else if (_isSpecialMode)
			{
				base.MouseEnter();
			}
		}

		internal override void MouseLeave()
		{
			if (_state <= State.Hover)
			{
				base.MouseLeave();
				UpdateStateAndSourceRegion(State.Default);
			}
			else if (_isSpecialMode)
			{
				base.MouseLeave();
			}
		}

		public virtual void Select()
		{
			if (_state <= State.Selected)
			{
				UpdateStateAndSourceRegion(State.Selected);
			}
		}

		public virtual void Unselect()
		{
			if (_state <= State.Selected)
			{
				UpdateStateAndSourceRegion(State.Default);
			}
		}

		public virtual void Disable()
		{
			// Always passes, since Disabled is highest; afterwards only assigning a new
			// ImageAtlas, which resets to Default, leaves Disabled.
			if (_state <= State.Disabled)
			{
				UpdateStateAndSourceRegion(State.Disabled);
			}
		}

		private Vector2 _defaultSize = Vector2.zero;
		public Vector2 DefaultSize
		{ 
			get { return _defaultSize; }
			set { _defaultSize = value; }
		}

		public override float BaseScale
		{
			get { return _baseScale; }
			set
			{
				_baseScale = value;
				UpdateStateAndSourceRegion(_state);
			}
		}

		private void UpdateStateAndSourceRegion(State newState) 
		{
			if (_imageAtlas != null)
			{
				// The state changes only while an atlas is set; without one the call is ignored.
				_state = newState;
				int index = (int)_state;
				// Without a name for this state the enum number is the atlas index; an index
				// outside the atlas leaves region and size unchanged.
				if (_stateNames != null && index < _stateNames.Length)
					index = _imageAtlas.GetIndex(_stateNames[index]);

				if (index >= 0 && index < _imageAtlas.Count)
				{
					Rect rect = _imageAtlas.GetSourceRect(index);
					SourceRegion = rect;

					// With a DefaultSize, sizes scale relative to the Default region; e.g. 100×40,
					// scale 1, default region 200 wide, hover region 220 gives width 110.
					if (!_defaultSize.Equals(Vector2.zero))
					{
						Rect defaultRect = GetDefaultSourceRect();
						if (!defaultRect.Equals(new Rect()))
						{
							Width  = Mathf.RoundToInt(_defaultSize.x * BaseScale * (rect.width  / defaultRect.width));
							Height = Mathf.RoundToInt(_defaultSize.y * BaseScale * (rect.height / defaultRect.height));
						}
					}
					else 
					{
						Width = Mathf.RoundToInt(SourceRegion.width * BaseScale);
						Height = Mathf.RoundToInt(SourceRegion.height * BaseScale);
					}
				}
			}
		}

		/// <summary>
		/// Region of the Default state, or an empty Rect when out of range, which makes the caller
		/// skip resizing.
		/// </summary>
		private Rect GetDefaultSourceRect()
		{
			Rect rect = new Rect();
			int index = 0;
			if (_stateNames != null && index < _stateNames.Length)
				index = _imageAtlas.GetIndex(_stateNames[index]);

			if (index >= 0 && index < _imageAtlas.Count)
				rect = _imageAtlas.GetSourceRect(index);
			return rect;
		}

		public bool IsPickable()
		{
			if (_isSpecialMode)
				return true;
			else
				return _state == State.Default;
		}

		public bool IsClickable()
		{
			return _state != State.Disabled;
		}

        public void Localize()
        {
            if (!string.IsNullOrEmpty(_toolTipLocaKey))
            {
                // Goes through the ToolTip setter, which refreshes properties only when the text
                // changed; needs Owner set.
                ToolTip = Owner.Localize(_toolTipLocaKey);
            }
        }
	}
}
