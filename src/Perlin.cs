/// <summary>Perlin noise generator; NoteRun only constructs it, so it holds nothing.</summary>
public class Perlin {
}
