namespace DorbeTro.Screenshot
{
}
