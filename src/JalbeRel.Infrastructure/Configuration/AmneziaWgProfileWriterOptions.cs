/*
 * Holds the profile writer's tunnel MTU, which defaults to 1280.
 */
namespace JalbeRel.Infrastructure.Configuration;

public sealed class AmneziaWgProfileWriterOptions
{
    public int Mtu { get; init; } = 1280;
}
