namespace g
{
}
