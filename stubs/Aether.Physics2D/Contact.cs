// Part of the small stand-in replacement for Aether.Physics2D written for this game.
using tainicom.Aether.Physics2D.Dynamics;

namespace tainicom.Aether.Physics2D.Dynamics.Contacts
{
    // A pair of fixtures that touch; handed to the OnCollision and OnSeparation handlers.
    public class Contact
    {
        internal readonly Fixture FixtureA, FixtureB;
        internal readonly long Key;
        internal bool BegunA, BegunB;   // whether OnCollision has been told to each side

        internal Contact(Fixture fixtureA, Fixture fixtureB, long key)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
            Key = key;
        }
    }
}
