/*
 * Named constants for audio, map drawing, map marks, hazards, music themes, part variants and
 * pickups.
 */
namespace MissionMoon
{
public enum GameAudioKind { Sound, Music }
public enum MapAreaUnits { BaseCells, Tiles }
/// <summary>
/// Danger is fixed at 5, which leaves 4 unused, and Entrance follows as 6.
/// </summary>
public enum MapMarkKind { Hero, Portal, Crystal, Part, Danger = 5, Entrance }
public enum MapWallStyle { Schematic, TerrainOutline }
public enum MoonHazardKind { PowerBox, MetalDebris, HotUnit }
public enum MusicTheme { MainMenu, Introduction, DreamSea, RainbowBay, WinterLake }
public enum PartVariant { Engine, Fuel, Navigation, Hull }
public enum PickupKind { Crystal, Part }
}
