/*
 * Paged grid container: all items live in _items, and Refresh lays out only the current page's
 * slice as Colums by Rows cells, keeping that slice in _currentItems. Visibility, pickability and
 * alpha are stored on the table and pushed onto that slice after every layout. With items shown, a
 * page change fades the items out; when the fade ends the new page is laid out, OnPageChanged
 * fires and the items fade back in. Update has to be called each frame for fades to advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	class Table : Container
	{
		public EventUtil<Action> OnPageChanged = new EventUtil<Action>();

		EaseUtil.ContinuesEaser _alphaEaser = null;

		/// <summary>
		/// Created lazily, with UpdateAlphaFade as the per-step callback and AlphaFadeDone hooked
		/// to OnEaseDone, so the hookup happens once.
		/// </summary>
		EaseUtil.ContinuesEaser AlphaEaser
		{
			get
			{
				if (_alphaEaser == null)
				{
					_alphaEaser = new EaseUtil.ContinuesEaser(UpdateAlphaFade);
					_alphaEaser.OnEaseDone += AlphaFadeDone;
				}
				return _alphaEaser;
			}
		}

		public override void Update(float deltaTime)
		{
			AlphaEaser.Update(deltaTime);

			base.Update(deltaTime);
		}

		void UpdateAlphaFade(EaseUtil.ContinuesEaser easer)
		{
			ItemsAlpha = easer.Current;
		}

		void AlphaFadeDone(EaseUtil.ContinuesEaser easer)
		{
			// Only a fade ending at 0, which is a page change, causes a relayout; the fade back in
			// ends at 1 and does nothing here.
			if (easer.Current == 0f)
			{
				Refresh();
				OnPageChanged.Invoke();
				AlphaEaser.Ease(0f, 1f, 0.3f);
			}
		}

		public void ClearFade()
		{
			if (AlphaEaser.IsEasing())
				AlphaEaser.Cancel();
		}

		private int _colums = 2;
		private int _rows = 4;
		private int _padding = 2;
		private int _page = 0;
		private List<Drawable> _items = new List<Drawable>();
		private List<AbstractGuiElement> _currentItems = new List<AbstractGuiElement>();
		private bool _itemsVisible = false;
		private bool _itemPickable = false;
		private float _itemsAlpha = 1;


		public Table(String name) : base(name) { }
		public Table(String name, int colums, int rows, GuiSystem guiSystem) : base(name)
		{
			_colums = colums;
			_rows = rows;
		}
		
		public int Colums {
			get { return _colums; }
			set {
				_colums = value;
				Refresh();
                UpdateProperties();
			}
		}
		public int Rows {
			get { return _rows; }
			set {
				_rows = value;
				Refresh();
                UpdateProperties();
			}
		}
		public int Padding {
			get { return _padding; }
			set {
				_padding = value;
				Refresh();
                UpdateProperties();
			}
		}
		public override int Width {
			set {
				base.Width = value;
				Refresh();
			}
		}
		public override int Height {
			set {
				base.Height = value;
				Refresh();
			}
		}
		
		public void AddItem(Drawable item)
		{
			// The item takes the current alpha at once but is positioned and shown only by the
			// next Refresh.
			item.Parent = this;
			item.Color = ColorUtil.ChangeAlpha(item.Color, _itemsAlpha);
            SetItemsAlpha(item.Children, _itemsAlpha);
			_items.Add(item);
		}
		public void RemoveItem(Drawable item)
		{
			if (ContainsItem(item))
			{
				RemoveChild(item);
				_items.Remove(item);
				// With a 2x4 grid, 9 items give 2 pages; removing one on page 1 leaves 8 items and
				// 1 page, so the table moves to page 0.
				UpdateCurrentPage();
			}
		}

		void UpdateCurrentPage()
		{
			if (_page >= Pages)
				SetPage(Pages-1, _itemsVisible);
		}
		public void RemoveItem(int index)
		{
			if (index >= 0 && index < _items.Count)
				RemoveItem(_items[index]);
		}
		public void Clear()
		{
			foreach (Drawable item in _items)
			{
				RemoveChild(item);
			}
			_items.Clear();
		}
		
		
		public IEnumerable<Drawable> Items {
			get { return _items; }
		}

		public IEnumerable<AbstractGuiElement> CurrentItems
		{
			get { return _currentItems; }
		}
		
		public bool ItemsVisible {
			get { return _itemsVisible; }
			set {
				_itemsVisible = value;
				SetItemsVisible(_currentItems, value);
			}
		}

		void SetItemsVisible(IEnumerable<AbstractGuiElement> items, bool visible)
		{
			foreach (var item in items)
			{
				if (item is Drawable)
					((Drawable) item).Visible = visible;

				SetItemsVisible(item.Children, visible);
			}
		}
		
		public bool ItemsPickable {
			get { return _itemPickable; }
			set {
				_itemPickable = value;
				foreach (Drawable item in _currentItems)
					item.Pickable = value;
			}
		}

		void SetItemsPickable(IEnumerable<AbstractGuiElement> items, bool pickable)
		{
			foreach (var item in items)
			{
				if (item is Drawable)
					((Drawable) item).Pickable = pickable;

				SetItemsPickable(item.Children, pickable);
			}
		}
		
		public float ItemsAlpha {
			get { return _itemsAlpha; }
			set {
				_itemsAlpha = value;
				SetItemsAlpha(_currentItems, value);
			}
		}

		void SetItemsAlpha(IEnumerable<AbstractGuiElement> items, float alpha)
		{
			foreach (var item in items)
			{
				if (item is Drawable)
					((Drawable)item).Alpha = alpha;

				SetItemsAlpha(item.Children, alpha);
			}
		}
		
		public int Pages {
			get {
				// Rounds up: 9 items in a 2x4 grid give ceil(9/8) = 2 pages; no items give 0.
				return (int)Math.Ceiling(_items.Count / (double)(_colums*_rows));
			}
		}
		public int CurrentPage {
			get { return _page; }
		}
		
		public void Refresh()
		{
			// While a fade runs the layout is left alone; the page chosen by SetPage is laid out
			// once the fade-out finishes.
			if (AlphaEaser.IsEasing())
				return;

			foreach (Drawable item in _items)
			{
				item.Visible = false;
				item.Pickable = false;
				item.Parent = null;
			}
			_currentItems.Clear();
			
			// Cell size after the gaps: Width 100, 2 columns, padding 2 gives (100 - 2) / 2 = 49,
			// so column 1 starts at x = 1 * (49 + 2) = 51, plus 49 more for right-aligned items.
			int width = (Width - (_colums-1)*_padding) / _colums;
			int height = (Height - (_rows-1)*_padding) / _rows;
			
			int page = _page * (_colums*_rows);
			for (int i = 0; i < _colums; i++)
			{
				for (int j = 0; j < _rows; j++)
				{
					// Items fill rows left to right: with 2 columns, cell i=1, j=2 on page 0 holds
					// item 5. The index grows with j, so the first index out of range ends that
					// column.
					int index = _colums * j + i + page;
					if (index < _items.Count)
					{
						if (_items[index] is GuiSprite)
						{
							((GuiSprite)_items[index]).Width = width;
							((GuiSprite)_items[index]).Height = height;
						}
						_items[index].X = i * (width + _padding) + (_items[index].HOrigin == HorizontalAlignment.Right ? width : 0);
						_items[index].Y = j * (height + _padding);
						_items[index].Parent = this;
						_currentItems.Add(_items[index]);
					}
					else break;
				}
			}
            // Reassigning the stored flags pushes visibility, pickability and alpha onto the newly
            // laid-out page.
            ItemsVisible = _itemsVisible;
            ItemsPickable = _itemPickable;
            ItemsAlpha = _itemsAlpha;
		}
		
		public bool HasMultiPages()
		{
            return Pages > 1;
		}
		
		public void NextPage()
		{
			if (Pages > 0)
				SetPage((CurrentPage + 1) % Pages);
		}
		public void PreviousPage()
		{
            // Wraps from page 0 to the last page; with no pages prev is -1 and SetPage rejects it.
            int prev = CurrentPage - 1;
            if(prev < 0){
                prev = Pages - 1;
            }
            SetPage(prev);
		}
		
		public bool SetPage(int page, bool ease = true)
		{
            if (page > -1 && page < Pages && page != _page)
            {
                _page = page;
                // Shown items with ease only start a fade-out, and AlphaFadeDone then lays out and
                // raises OnPageChanged; the direct Refresh path does not raise that event.
                if (ItemsVisible && ease)
                    AlphaEaser.Ease(1f, 0f, 0.3f);
                else Refresh();

				return true;
			}
			else return false;
		}

		internal bool ContainsItem(Drawable item)
		{
			return _items.Contains(item);
		}

		internal int IndexOf(Drawable item)
		{
			return _items.IndexOf(item);
		}
	}
}
