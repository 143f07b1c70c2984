// Stand-in for 2D Toolkit's tk2dSprite: a plain sprite with the base sprite's state.
public class tk2dSprite : tk2dBaseSprite
{
}
