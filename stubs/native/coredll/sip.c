/* Stand-in for the Windows CE soft input panel call of coredll.dll (SipShowIM): the terminal's
   on-screen keyboard. It keeps whether the panel is shown (SIPF_ON) and answers TRUE. */

#define SIPF_ON 0x00000001u

static int sip_visible;

int SipShowIM(unsigned int dwFlag)
{
    sip_visible = (dwFlag & SIPF_ON) != 0;
    return 1;
}
