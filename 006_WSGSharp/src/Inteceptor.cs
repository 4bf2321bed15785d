namespace WSGSharp
{
}
