namespace Talneto.ControlX.Data.ProjectDto;

/// <summary>
/// What one channel of a pixel drives. Codes from White (5) up are single-channel (grey) codes.
/// </summary>
public enum ControlXColorCodes
{
    Red = 0,
    Green = 1,
    Blue = 2,
    White = 5,
}
