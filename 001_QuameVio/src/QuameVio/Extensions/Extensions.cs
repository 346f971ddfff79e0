// The QuameVio.Extensions namespace: ColoredBubbleBase imports it; nothing in it is used.
namespace QuameVio.Extensions
{
}
