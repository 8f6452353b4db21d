namespace FlashMe.User_Interface
{
} 
