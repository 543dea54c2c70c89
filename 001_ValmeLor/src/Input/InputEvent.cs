namespace ValmeLor.Input
{
}
