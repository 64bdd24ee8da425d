namespace nsNorriRix
{
    namespace nsAPI
    {
    }//nsAPI
}//nsNorriRix
