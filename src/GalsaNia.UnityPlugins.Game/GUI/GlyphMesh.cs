/*
 * Lays out a string in a bitmap font and builds a Unity Mesh of textured quads, one per glyph the
 * font has. Setters only mark the mesh dirty. Reading Mesh or calling Validate runs Rebuild, which
 * splits the trimmed text into chunks at spaces and newlines. It then sets wrap flags with a
 * greedy or a balancing layout and walks the chunks to push quads and update Width and Height. A
 * '$' before a visible character starts an inline chunk that an ISpecialChunkProvider sizes and
 * draws outside the mesh. A running index keeps per-character advances in step across chunks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DrateVik.TextBox;


using RawMesh = System.Collections.Generic.List<UnityEngine.Vector3>;
using UVMesh = System.Collections.Generic.List<UnityEngine.Vector2>;
using ColorMesh = System.Collections.Generic.List<UnityEngine.Color>;
using IndexMesh = System.Collections.Generic.List<int>;

namespace GalsaNia.UnityPlugins.Game.GUI
{
  /// <summary>
  /// Converts a String object into a Unity Mesh object.
  /// </summary>
  public class GlyphMesh
  {
    public enum WrapMode {
      Classic,
      
      /// <summary>
      /// A smarter wrapping algorithm.
      /// </summary>
      Block,
      
      /// <summary>
      /// A smarter wrapping algorithm.
      /// </summary>
      BlockWithCenteredLines
    }

    /// <summary>
    /// Opens a special chunk in Split only at the start of a chunk, only when a provider is set,
    /// and only when the next character is above space; elsewhere it is plain text.
    /// </summary>
    private const char ESCAPE_CHARACTER = '$';

    private CCFont _font;
    private string _text;
    private Mesh _mesh;

    public ISpecialChunkProvider SpecialChunkProvider {
      get { return this._specialChunkProvider; }
      set {
        if (this._specialChunkProvider != value)
          FlagDirty();
        this._specialChunkProvider = value;
      }
    }
    private ISpecialChunkProvider _specialChunkProvider = null;

    /// <summary>
    /// Set by the constructors and by setters whose value changes; cleared only after Validate has
    /// run Rebuild.
    /// </summary>
    private bool _dirty = false;
    private float _lineHeight = 1.0f;
    private float _spacing = 0.0f;
    private float _wordWrapWidth = 0.0f;
    private WrapMode _wordWrapMode = WrapMode.Classic;

    private Color _highColor = new Color(1.0f, 1.0f, 1.0f);
    private Color _lowColor = new Color(1.0f, 1.0f, 1.0f);

    /// <summary>
    /// Extents from the last Rebuild, in mesh units; they go stale until Mesh or Validate triggers
    /// the next rebuild.
    /// </summary>
    float _width;
    float _height;

    public GlyphMesh()
    {
      this._mesh = new Mesh();
      this._dirty = true;
    }

    public GlyphMesh(CCFont font)
      : this()
    {
      this._font = font;
      this._dirty = true;
    }

    /// <summary>
    /// The font which is used to render the mesh.
    /// </summary>
    public CCFont Font
    {
      get { return this._font; }
      set
      {
        if (this._font != value)
          FlagDirty();
        this._font = value;
      }
    }

    private void FlagDirty()
    {
      this._dirty = true;
    }

    private void ClearDirty()
    {
      this._dirty = false;
    }

    /// <summary>
    /// The text represented by the mesh.
    /// </summary>
    public string Text
    {
      get { return this._text; }
      set
      {
        if (this._text != value)
          FlagDirty();
        this._text = value;
      }
    }

    /// <summary>
    /// The distance between lines in the mesh.
    /// </summary>
    public float LineHeight
    {
      get { return this._lineHeight; }
      set
      {
        if (this._lineHeight != value)
          FlagDirty();
        this._lineHeight = value;
      }
    }

    /// <summary>
    /// The amount of spacing in the mesh.
    /// </summary>
    public float Spacing
    {
      get { return this._spacing; }
      set
      {
        if (this._spacing != value)
          FlagDirty();
        this._spacing = value;
      }
    }

    /// <summary>
    /// The constraint for word wrapping.
    /// </summary>
    public float WordWrapWidth
    {
      get { return this._wordWrapWidth; }
      set
      {
        if (this._wordWrapWidth != value)
          FlagDirty();
        this._wordWrapWidth = value;
      }
    }

    /// <summary>
    /// The wrap mode
    /// </summary>
    public WrapMode WordWrap
    {
      get { return this._wordWrapMode; }
      set
      {
        this._wordWrapMode = value;
      }
    }

    /// <summary>
    /// The color of the top vertices on the text.
    /// </summary>
    public Color TextColor
    {
      // TextColor reads and writes _lowColor, which PushGlyph puts on the third and fourth vertex
      // of each quad; HighTextColor colors the first two.
      get { return this._lowColor; }
      set
      {
        if (this._lowColor != value)
          FlagDirty();
        this._lowColor = value;
      }
    }

    /// <summary>
    /// The color of the bottom vertices of the text.
    /// </summary>
    public Color HighTextColor
    {
      get { return this._highColor; }
      set
      {
        if (this._highColor != value)
          FlagDirty();
        this._highColor = value;
      }
    }

    /// <summary>
    /// The constructed mesh of text.
    /// </summary>
    public Mesh Mesh
    {
      get
      {
        Validate();
        return this._mesh;
      }
    }

    /// <summary>
    /// True if the mesh is valid.
    /// </summary>
    public bool IsValid
    {
      // Does not call Validate, so it reflects the last rebuild even while the mesh is dirty.
      get { return this._mesh != null && this._mesh.vertexCount > 0; }
    }

    /// <summary>
    /// Validate the mesh and reconstruct it if it is not valid.
    /// </summary>
    public void Validate()
    {
      if (!this._dirty)
        return;
      Rebuild();
      ClearDirty();
    }

    private float GetRequiredGlyphSpace(int i)
    {
      float ret = 0.0f;
      // Callers pass an index into the trimmed text; adding the leading whitespace count maps it
      // into _text, so index 0 in "  Hi" becomes 2, the 'H'.
      i += this._text.Length - this._text.TrimStart().Length; // i counts in the trimmed text
      if (i > this._text.Length)
        return ret;

      char c = this._text[i];
      // The last character of _text gets neither kerning against a neighbour nor the extra
      // spacing.
      bool lastChar = (i == this._text.Length - 1);

      // return space required for character
      if (c > ' ')
      {
        if (this._font.HasChar(c))
        {
          CCFont.Char ch = this._font[c];
          if (this._font.supportsKerning && !lastChar)
            ret += ch.AdvanceWithKerning(this._text[i + 1]);
          else
            ret += ch.advance;
        }
      }
      else if (c == ' ')
      {
        // Characters below space, such as '\n', fall through with zero advance and receive only
        // the spacing.
        ret += this._font.spaceAdvance;
      }

      // if we are now on the last character we're done
      if (lastChar)
        return ret;

      // factor in spacing
      ret += this._spacing;

      return ret;
    }

    /// <summary>
    /// Sums widths per line and opens a new entry at each chunk flagged Wrap. Widths 10, 20 (wrap),
    /// 5 give [10, 25] with a max of 25. An empty sequence yields [0].
    /// </summary>
    private List<float> CalculateLineWidths(IEnumerable<IChunk> chunks, out float maxLineWidth) {
      List<float> lineLengths = new List<float>() { 0.0f };
      maxLineWidth = 0.0f;

      foreach (IChunk chunk in chunks) {
        if (chunk.Wrap) {
          lineLengths.Add(chunk.Width);
        } else {
          lineLengths[lineLengths.Count - 1] += chunk.Width;
        }
        if (lineLengths[lineLengths.Count - 1] > maxLineWidth) {
          maxLineWidth = lineLengths[lineLengths.Count - 1];
        }
      }

      return lineLengths;
    }

    /// <summary>
    /// Reconstruct the mesh.
    /// </summary>
    private void Rebuild()
    {
      this._mesh.Clear();

      // Icons from the previous build go first, even when font or text is now null, so they never
      // outlive the mesh they belonged to.
      if (this._specialChunkProvider != null)
        this._specialChunkProvider.ClearChunks();
      
      // With no font or text the mesh stays empty, and Width and Height keep their previous
      // values.
      if (this._font == null || this._text == null)
        return;

      int glyphCount = this.CountRequiredGlyphs(this._text);

      // Capacity only: four vertices, colors and UVs plus six indices per character above space.
      ColorMesh colors = new ColorMesh(4 * glyphCount);
      RawMesh vertices = new RawMesh(4 * glyphCount);
      UVMesh uv = new UVMesh(4 * glyphCount);
      IndexMesh triangles = new IndexMesh(6 * glyphCount);

      Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
      // Must advance once per character of the trimmed text, including those consumed by special
      // chunks, so GetRequiredGlyphSpace reads the right character and kerning neighbour.
      int pathIndex = 0;
      _height = LineHeight;
      _width = 0.0f;
      
      // In Classic mode this sequence is lazy and re-splits the text each time it is enumerated.
      // CalculateLineWidths and the loop below therefore get separate but identical chunks.
      IEnumerable<IChunk> chunks = Layout(Split(_text.Trim()), _wordWrapWidth);
      
      float maxLineWidth = 0.0f;
      var lineLengths = CalculateLineWidths(chunks, out maxLineWidth);
      int lineIndex = 0;
      // Shifts each line by half its shortfall from the widest line: a max of 100 and a line of 60
      // start at x = 20.
      if (_wordWrapMode == WrapMode.BlockWithCenteredLines && lineLengths.Count > 0)
        pos.x = (maxLineWidth - lineLengths[lineIndex]) / 2.0f;

      foreach (var chunk in chunks) {

        if (chunk.Wrap) {
          if (_wordWrapMode == WrapMode.BlockWithCenteredLines) {
            lineIndex++;
            pos.x = (maxLineWidth - lineLengths[lineIndex]) / 2.0f;
          } else {
            pos.x = 0.0f;
          }
          // Lines advance towards negative y; Height is the first line plus one LineHeight per
          // wrap.
          pos.y -= _lineHeight;
          this._height += LineHeight;
        }

        if (chunk is TextChunk) {

          string txt = (chunk as TextChunk).Text;

          for (int i = 0; i < txt.Length; i++) {
            char c = txt[i];
            // The advance is taken before the font check, so characters the font lacks still move
            // the pen.
            float advance = GetRequiredGlyphSpace(pathIndex++);

            if (this._font.HasChar(c))
              this.PushGlyph(this._font[c], pos, vertices, uv, triangles, colors);

            pos.x += advance;
          }
        } else if (chunk is SpecialChunk && _specialChunkProvider != null) {
          SpecialChunk special = chunk as SpecialChunk;
          // The provider gets y negated, so line offsets become positive, and x pulled back by one
          // space advance; its return value moves the pen.
          pos.x += _specialChunkProvider.CreateSpecialChunk(new Vector2(pos.x - _font.spaceAdvance, -pos.y), special);

          if (special.Id != null) {
            // The special chunk consumed the '$', its id and the trailing delimiter: for "$abc
            // def" the index skips 3 + 2 characters and lands on 'd'.
            pathIndex += special.Id.Length + 2;
          }
        }

        this._width = System.Math.Max(this._width, pos.x);
      }
      
      _mesh.vertices = vertices.ToArray();
      _mesh.colors = colors.ToArray();
      _mesh.uv = uv.ToArray();
      _mesh.triangles = triangles.ToArray();
      _mesh.RecalculateBounds();
    }

    public float Width
    {
      get { return _width; }
    }

    public float Height
    {
      get { return _height; }
    }

    /// <summary>
    /// Balances line lengths. It counts lines with a greedy pass, then walks the list and sets Wrap
    /// in place. A break goes before a chunk that would overflow the original width, or when
    /// stopping now is closer to the target or to the goal. The target starts at the original width
    /// and then becomes the previous line's width. The goal is the remaining width spread over the
    /// remaining lines.
    /// </summary>
    private IEnumerable<IChunk> LayoutBlock(List<IChunk> chunks, float wrapWidth, int depth = 0)
    {
      float wrapWidthOri = wrapWidth;
      
      float totalWidth = 0.0f;
      foreach (var chunk in chunks)
        totalWidth += chunk.Width;
      
      // LayoutSimple re-splits _text instead of reading chunks, so this count leaves the list's
      // Wrap flags untouched.
      int lineCount = LayoutSimple(chunks, wrapWidth).Where(chunk => chunk.Wrap).Count() + 1;

      if (lineCount == 1 || wrapWidth <= 0)
        return LayoutSimple(chunks, wrapWidth);
      else {
        // Each retry raises the goal by 5%, which favours longer lines and fewer breaks.
        float lineFactor = 1.0f + depth * 0.05f;
        float lineGoal = lineFactor * (totalWidth / lineCount);
        float currentWidth = 0;
        int wraps = 0;

        for (int i = 0; i < chunks.Count; i++) {
          var chunk = chunks[i];
          bool overflow = (currentWidth + chunk.Width) > wrapWidthOri;
          float curDiff = Mathf.Abs(currentWidth - wrapWidth);
          float futDiff = Mathf.Abs(currentWidth + chunk.Width - wrapWidth);
          float curGoal = Mathf.Abs(currentWidth - lineGoal);
          float futGoal = Mathf.Abs(currentWidth + chunk.Width - lineGoal);
          // Widths 30, 30, 30, 30 at width 100 give 90 + 30 greedily and a goal of 60. Here the
          // break lands before the third chunk because 60 already meets the goal, which leaves two
          // lines of 60.
          if (i > 0 && (overflow || curDiff < futDiff || curGoal < futGoal)) {
            wrapWidth = currentWidth;
            currentWidth = 0.0f;

            chunk.Wrap = true;
            wraps++;

            totalWidth = 0;
            for (int j = i; j < chunks.Count; j++)
              totalWidth += chunks[j].Width;

            // Remaining width over lines not yet started; in that example 60 over one line keeps
            // the goal at 60.
            lineGoal = lineFactor * totalWidth / (lineCount - wraps);

          } else
            chunk.Wrap = false;

          currentWidth += chunk.Width;
        }

        // A result with more lines than the greedy pass is retried. Depths 0 to 11 allow 12
        // balancing passes before the greedy layout is used instead.
        if (wraps < lineCount)
          return chunks; // done
        else if (depth > 10)
          return LayoutSimple(chunks, wrapWidthOri);
        else
          return LayoutBlock(chunks, wrapWidthOri, depth + 1); // try again
      }
    }

    private IEnumerable<IChunk> Layout(IEnumerable<IChunk> chunks, float wrapWidth)
    {
      switch (_wordWrapMode) {
        case WrapMode.BlockWithCenteredLines:
        case WrapMode.Block:
          return this.LayoutBlock(chunks.ToList(), wrapWidth);
        default:
          return this.LayoutSimple(chunks, wrapWidth);
      }
    }

    /// <summary>
    /// Greedy wrap: a chunk that would pass wrapWidth starts a new line, and a wrapWidth of zero or
    /// less disables wrapping. It re-splits _text instead of reading chunks, so every enumeration
    /// yields fresh objects.
    /// </summary>
    private IEnumerable<IChunk> LayoutSimple(IEnumerable<IChunk> chunks, float wrapWidth) 
    {
      float currentWidth = 0.0f;
      
      foreach (var chunk in Split(this._text.Trim())) {

        if (wrapWidth > 0.0f && (currentWidth + chunk.Width) > wrapWidth){

          currentWidth = 0.0f;
          chunk.Wrap = true;
        } else
          chunk.Wrap = false;

        currentWidth += chunk.Width;

        yield return chunk;
      }
    }

    /// <summary>
    /// Each chunk ends after a space or newline, which stays inside it. Text chunks gather
    /// characters and their advances, so i must index the trimmed text.
    /// </summary>
    private IEnumerable<IChunk> Split(string text)
    {
      if (text.Length == 0)
        yield break;

      IChunk currentSpecialChunk = null; // special chunk that is being built
      string currentSpecialChunkString = ""; // special chunk string

      for (int i = 0; i < text.Length; i++) {
        char c = text[i];

        // Appending comes before creation, so the '$' never enters the collected id.
        if (currentSpecialChunk is SpecialChunk)
          currentSpecialChunkString += c;
        if (currentSpecialChunk == null) {
          if (this._specialChunkProvider != null && c == ESCAPE_CHARACTER && i + 1 < text.Length && text[i + 1] > ' ')
            currentSpecialChunk = new SpecialChunk();
          else
            currentSpecialChunk = new TextChunk();
        }

        if (currentSpecialChunk is TextChunk) {
          float adv = GetRequiredGlyphSpace(i);
          (currentSpecialChunk as TextChunk).Text += c;
          currentSpecialChunk.Width += adv;
        }
        
        if (c == '\n' || c == ' ') {
          if (currentSpecialChunk is SpecialChunk && this._specialChunkProvider != null) {
            // The collected string still ends with its delimiter, which Trim removes before the
            // provider resolves it.
            currentSpecialChunk = this._specialChunkProvider.GetSpecialChunk(currentSpecialChunkString.Trim());
            currentSpecialChunkString = "";
          }

          yield return currentSpecialChunk;
          currentSpecialChunk = null;
        }
      }

      if (currentSpecialChunk is SpecialChunk && this._specialChunkProvider != null) {
        currentSpecialChunk = this._specialChunkProvider.GetSpecialChunk(currentSpecialChunkString.Trim());
        currentSpecialChunkString = "";
      }

      // Both callers pass trimmed text, whose last character is never a space or newline, so this
      // final chunk is non-null whenever the text is non-empty.
      yield return currentSpecialChunk;
    }

    /// <summary>
    /// Counts characters above space in _text; Rebuild only uses the count to presize buffers.
    /// </summary>
    private int CountRequiredGlyphs(string text)
    {
      int result = 0;
      for (int i = 0; i < this._text.Length; i++) {
        char c = this._text[i];
        if (c > ' ')
          result++;
      }
      return result;
    }

    /// <summary>
    /// Appends one quad: four UVs, four vertices offset by the glyph offsets, four colors, and
    /// triangles (0,1,2) and (0,2,3). pos is a Vector3 struct passed by value, so the caller's pen
    /// is unchanged.
    /// </summary>
    private void PushGlyph(CCFont.Char c, Vector3 pos, RawMesh vertices, UVMesh uv, IndexMesh triangles, ColorMesh colors)
    {
      // lower left
      Vector2 v2;
      v2.x = c.uMin;
      v2.y = c.vMax;
      uv.Add(v2);

      // lower right
      v2.x = c.uMax;
      uv.Add(v2);

      // upper right
      v2.y = c.vMin;
      uv.Add(v2);

      // upper left
      v2.x = c.uMin;
      uv.Add(v2);

      int faceStart = vertices.Count;

      // lower left
      pos.x += c.xOffset;
      pos.y += c.yOffset;
      vertices.Add(pos);

      // lower right
      pos.x += c.width;
      vertices.Add(pos);

      // upper right
      pos.y -= c.height;
      vertices.Add(pos);

      // upper left
      pos.x -= c.width;
      vertices.Add(pos);

      // lower left
      colors.Add(this._highColor);
      // lower right
      colors.Add(this._highColor);
      // upper right
      colors.Add(this._lowColor);
      // upper left
      colors.Add(this._lowColor);

      // face coords
      triangles.Add(faceStart);
      triangles.Add(faceStart + 1);
      triangles.Add(faceStart + 2);
      triangles.Add(faceStart);
      triangles.Add(faceStart + 2);
      triangles.Add(faceStart + 3);
    }
    
    private class TextChunk : IChunk {
      public string Text;
      private float _width;

      public float Width {
        get { return _width; }
        set { _width = value; }
      }

      private bool _wrap;

      public bool Wrap {
        get {
          return _wrap;
        }
        set {
          _wrap = value;
        }
      }
    }

    public class SpecialChunk : IChunk {
      public string Id;

      private float _width;

      public float Width {
        get { return _width; }
        set { _width = value; }
      }

      private bool _wrap;

      public bool Wrap {
        get {
          return _wrap;
        }
        set {
          _wrap = value;
        }
      }
    }

    /// <summary>
    /// Width is in mesh units; Wrap, set by layout, means the chunk starts a new line.
    /// </summary>
    private interface IChunk {
      float Width { get; set; }
      bool Wrap { get; set; }
    }

    /// <summary>
    /// GetSpecialChunk is called during Split, CreateSpecialChunk during Rebuild's walk, and
    /// ClearChunks at the start of every Rebuild.
    /// </summary>
    public interface ISpecialChunkProvider {
      SpecialChunk GetSpecialChunk(string id);
      float CreateSpecialChunk(Vector2 pos, SpecialChunk chunk);
      void ClearChunks();
    }
  }
}
